/*
 * Prefabs queued through RegisterPrefab are added to Netcode's NetworkManager after
 * GameNetworkManager.Start runs, and then the plug-in's components are attached to enemy prefabs
 * that already exist.
 */
using System.Collections.Generic;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Patches
{
    [HarmonyPatch(typeof(GameNetworkManager))]
    public class GameNetworkManagerPatch
    {
        private static List<GameObject> prefabs = new List<GameObject>();

        /// <summary>
        /// Only prefabs queued before GameNetworkManager.Start are registered by this class, and a
        /// prefab queued twice is added twice.
        /// </summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            prefabs.Add(prefab);
        }

        [HarmonyPatch(typeof(GameNetworkManager), "Start")]
        [HarmonyPostfix]
        private static void Start()
        {
            foreach (GameObject prefab in prefabs)
            {
                NetworkManager.Singleton.AddNetworkPrefab(prefab);
                Diversity.mls.LogDebug($"Registered network prefab: {prefab.name}");
            }

            Enemies.AddComponentsToExistingPrefabs();
        }
    }
}
