using DiversityRemastered.Player;
using UnityEngine;

namespace DiversityRemastered.Misc
{
    /// <summary>
    /// Punishes a player for holding eye contact with these eyes. Within 8 units and with line of
    /// sight, it locks the player's view on the eyes and raises fear and screen static with look
    /// time. After 10 seconds it kills the player and shuts itself off for good.
    /// </summary>
    public class EyeBehaviour : MonoBehaviour
    {
        public StairsManager? manager;

        public Transform eyes;

        private float timeLooking = 0f;

        private bool disabled = false;

        private void Update()
        {
            var player = manager.player.GetComponent<PlayerRevamp>();

            // Once disabled, the forced look is released every frame before the early return.
            if (disabled)
            {
                player.forceLook = false;
                player.forceLookPosition = Vector3.zero;
            }

            if (!player || manager.player.isPlayerDead || disabled) return;
            var distance = Vector3.Distance(eyes.position, manager.player.gameplayCamera.transform.position);
            eyes.LookAt(manager.player.gameplayCamera.transform.position);

            // Fear and static scale with timeLooking / 10. At 5 seconds, fear is 0.5 and static is
            // halfway from the manager's amount to 1.
            if (distance < 8 && manager.player.HasLineOfSightToPosition(eyes.position))
            {
                timeLooking += Time.deltaTime;
                player.forceLook = true;
                player.forceLookPosition = eyes.position;
                manager.player.JumpToFearLevel(Mathf.Clamp01(timeLooking / 10));
                DiversityManager.staticIntensity =
                    Mathf.Lerp(manager.GetStaticAmount(), 1.0f, Mathf.Clamp01(timeLooking / 10));
                if (timeLooking >= 10)
                {
                    manager.player.KillPlayer(Vector3.zero, causeOfDeath: CauseOfDeath.Abandoned, deathAnimation: 1);
                    timeLooking = 0f;
                    player.forceLook = false;
                    player.forceLookPosition = Vector3.zero;
                    disabled = true;
                }
            }
            else
            {
                // Breaking contact resets the timer completely and restores the manager's static
                // level.
                timeLooking = 0f;
                player.forceLook = false;
                player.forceLookPosition = Vector3.zero;
                manager.SetStaticAmount();
            }
        }
    }
}
