/*
 * Loads optional custom enemies from the main asset bundle and attaches extra behaviour components
 * to vanilla network prefabs, with each step gated by a config entry from the statically imported
 * Configuration. Setup only wraps Register in debug logging. AddComponentsToExistingPrefabs walks
 * the prefab list of NetworkManager.Singleton, so the network manager and its prefab list must
 * already exist when it runs.
 */
using BepInEx.Configuration;
using DiversityRemastered.Misc;
using DiversityRemastered.Monsters;
using UnityEngine.AI;
using UnityEngine;
using Unity.Netcode;
using DiversityRemastered.Patches;
using static DiversityRemastered.Configuration;
using DiversityRemastered.Items;
using UnityEngine.SceneManagement;

namespace DiversityRemastered
{
    public class Enemies
    {
        public static void Setup()
        {
            Diversity.mls.LogDebug($"Setting up the enemies...");
            Register();
            Diversity.mls.LogDebug($"Enemies are setup!");
        }

        public static void Register()
        {
            // Each enemy is skipped when its config entry is false. The Watcher goes through
            // DiversityAIManager.RegisterEnemy, while the Walker is only added through
            // GameNetworkManagerPatch.RegisterPrefab.
            if(watcher.Value)DiversityRemastered.Misc.DiversityAIManager.RegisterEnemy(ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/Watcher/Watcher.prefab"));
            if(walker.Value) DiversityRemastered.Patches.GameNetworkManagerPatch.RegisterPrefab(ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/walker/Prefab/Walker.prefab"));

        }

        public static void AddComponentsToExistingPrefabs()
        {

            // Prefabs are matched by GameObject name, and names not listed are left untouched.
            // Components are added to the prefab itself, so instances spawned afterwards carry
            // them.
            foreach (NetworkPrefab networkPrefab in NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs) 
            {
                switch (networkPrefab.Prefab.name)
                {
                    case "Flowerman": if (brakenRevamp.Value)
                            networkPrefab.Prefab.AddComponent<BrakenRevamp>();
                        break;
                    case "Crawler": if (crawlerRevamp.Value)
                            networkPrefab.Prefab.AddComponent<CrawlerRevamp>();
                        break;
                    case "SandSpider": if (spiderRevamp.Value)
                            networkPrefab.Prefab.AddComponent<SpiderRevamp>();
                        break;
                    case "Centipede": if (centipedeRevamp.Value)
                            networkPrefab.Prefab.AddComponent<CentipedeRevamp>();
                        break;
                    case "DressGirl": if (dressGirlRevamp.Value)
                        networkPrefab.Prefab.AddComponent<DressGirlRevamp>();
                        break;
                    case "Blob": 
                        if (hydrogeneRevamp.Value)
                        {
                            PullObjects pull = networkPrefab.Prefab.AddComponent<PullObjects>();
                            // Loops over the direct children of "Armature" only, not deeper
                            // descendants.
                            foreach (Transform bone in networkPrefab.Prefab.transform.Find("Armature"))
                            {
                                BlobRevamp blobRevamp = bone.gameObject.GetComponent<BlobRevamp>();

                                // A bone gets a BlobRevamp only if it has a BoxCollider and none
                                // already. Every added BlobRevamp points at the single PullObjects
                                // on the root, so all bones share one puller.
                                if (!blobRevamp && bone.gameObject.GetComponent<BoxCollider>()) {
                                    blobRevamp = bone.gameObject.AddComponent<BlobRevamp>();
                                    blobRevamp.pull = pull;
                                }
                            }
                        }
                        break;
                    // Teleporter and RadarBooster get their components without any config check.
                    case "Teleporter": 
                            networkPrefab.Prefab.AddComponent<ShipTeleporterRevamp>();
                        break;
                    case "RadarBooster":
                        networkPrefab.Prefab.AddComponent<RadarBoosterItemRevamp>();
                        break;

                }
            }

        }
    }
}
