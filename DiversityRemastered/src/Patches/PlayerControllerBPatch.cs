/*
 * After PlayerControllerB.KillPlayer runs, the player's PlayerRevamp gets OnDeath; players without
 * that component are skipped, so they get only the game's own death handling.
 */
using DiversityRemastered.Player;
using GameNetcodeStuff;
using HarmonyLib;

namespace DiversityRemastered.Patches
{
    [HarmonyPatch(typeof(PlayerControllerB))]
    class PlayerControllerBPatch
    {
        [HarmonyPatch(typeof(PlayerControllerB), "KillPlayer")]
        [HarmonyPostfix]
        public static void KillPlayer(PlayerControllerB __instance)
        {
            var script = __instance.GetComponent<PlayerRevamp>();
            if (script != null)
                script.OnDeath();
        }
    }
}
