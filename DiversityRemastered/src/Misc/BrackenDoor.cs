/*
 * Counts a kidnapped player's interactions with a door. On the 25th it teleports them back to the
 * position stored on StartOfRoundRevamp and clears their kidnap flags. It also raises their fear
 * and shows their map dot again.
 */
using DiversityRemastered.Player;
using GameNetcodeStuff;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DiversityRemastered.Misc
{
    public class BrackenDoor : MonoBehaviour
    {
        public int clicks = 0;

        public void CheckClicks(PlayerControllerB player)
        {
            clicks++;

            if (clicks >= 25)
            {
                StartOfRoundRevamp currentRound = StartOfRound.Instance.gameObject.GetComponent<StartOfRoundRevamp>();
                PlayerRevamp playerRevamp = player.gameObject.GetComponent<PlayerRevamp>();

                // If either component is missing, the method returns without resetting clicks, so
                // every later click retries the escape.
                if (currentRound == null) return;
                if (playerRevamp == null) return;

                player.TeleportPlayer(currentRound.lastPosition);
                // Weather effects are reapplied only when the teleport leaves the player outside
                // the factory.
                if (!player.isInsideFactory)
                {
                    TimeOfDay.Instance.SetWeatherEffects();
                }

                playerRevamp.kidnapped = false;
                playerRevamp.kidnapSequence = false;
                player.JumpToFearLevel(1f);

                player.gameObject.transform.Find("Misc").Find("MapDot").gameObject.SetActive(true);

                clicks = 0;
            }
        }
    }
}
