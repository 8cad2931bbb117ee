using DiversityRemastered.Misc;
using DiversityRemastered.Monsters;
using DiversityRemastered.Player;
using GameNetcodeStuff;
using HarmonyLib;

namespace DiversityRemastered.Patches
{
    [HarmonyPatch(typeof(FlowermanAI))]
    class FlowermanAIPatch
    {
        /// <summary>
        /// With the revamp on, the bracken takes the player into the bracken room instead of
        /// killing them. BrackenDoor takes them back to where they were taken.
        /// </summary>
        [HarmonyPatch(typeof(FlowermanAI), "KillPlayerAnimationClientRpc")]
        [HarmonyPrefix]
        public static bool Kidnap(FlowermanAI __instance, int playerObjectId)
        {
            if (!Configuration.brakenRevamp.Value) return true;

            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerObjectId];
            PlayerRevamp playerRevamp = player.GetComponent<PlayerRevamp>();
            StartOfRoundRevamp.Instance.lastPosition = player.transform.position;
            player.TeleportPlayer(DiversityManager.brackenSpawn.position);
            playerRevamp.ToggleRadarDot(false);
            playerRevamp.kidnapped = true;
            DiversityManager.ambience.enabled = true;
            playerRevamp.StartCoroutine(playerRevamp.KidnapSequence(__instance));
            __instance.GetComponent<BrakenRevamp>().ResetAnimation();
            return false;
        }
    }
}
