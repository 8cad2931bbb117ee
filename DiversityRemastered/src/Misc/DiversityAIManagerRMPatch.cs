using DiversityRemastered.Monsters;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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

        /// <summary>
        /// Once the level is built, the Watcher's sight gets its lights and steam valves and the
        /// bracken its light animators. The lists are copies, so clearing them leaves the game's.
        /// </summary>
        [HarmonyPatch("FinishGeneratingLevel")]
        [HarmonyPostfix]
        private static void FinishGeneratingLevel(RoundManager __instance)
        {
            DiversityAIManager.Instance.lights = new List<Light>(__instance.allPoweredLights);
            DiversityAIManager.Instance.valves = Object.FindObjectsOfType<SteamValveHazard>().ToList();
            DiversityManager.brackenLights = new List<Animator>(__instance.allPoweredLightsAnimators);
        }
    }
}
