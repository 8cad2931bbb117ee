using DiversityRemastered.Monsters;
using HarmonyLib;

namespace DiversityRemastered.Misc
{
    [HarmonyPatch(typeof(RoundManager))]
    public class DiversityAIManagerRMPatch
    {
        /// <summary>
        /// Runs before the game's hourly batch, and only on the server once the game has started.
        /// Vanilla spawning still runs afterwards.
        /// </summary>
        [HarmonyPatch("AdvanceHourAndSpawnNewBatchOfEnemies")]
        [HarmonyPrefix]
        private static void AdvanceHourAndSpawnNewBatchOfEnemies(RoundManager __instance)
        {
            Diversity.mls.LogDebug("Plotting enemies: " + DiversityAIManager.Instance.IsServer + " " +
                                   GameNetworkManager.Instance.gameHasStarted);
            if (DiversityAIManager.Instance.IsServer && GameNetworkManager.Instance.gameHasStarted)
            {
                DiversityAIManager.Instance.SpawnRandomEnemy();
            }
        }
    }
}
