/*
 * Checks what the plug-in's start leaves behind after Game.Start: one config file with
 * CrawlerRevamp on, the extra audio bundle, a Harmony patch on BreakerBox.SwitchBreaker, the
 * Walker and Watcher prefabs registered with the network manager, and the revamp components added
 * to the named base prefabs. The second test covers a disk name the bundle lacks: SpawnDisk
 * returns null and logs an error line.
 */
using System.IO;
using System.Linq;
using BepInEx;
using DiversityRemastered.Items;
using DiversityRemastered.Misc;
using DiversityRemastered.Monsters;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace DiversityRemastered.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void StartLoadsSettingsBundlesPatchesAndAddsTheRevamps()
        {
            Game.Start();

            // Single fails if the process's config folder holds more than one .cfg file.
            Assert.Contains("CrawlerRevamp = true", File.ReadAllText(Directory.GetFiles(Paths.ConfigPath, "*.cfg").Single()));
            Assert.NotNull(ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/eerie1.ogg"));
            Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(BreakerBox) && m.Name == "SwitchBreaker");
            var prefabs = NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs.Select(p => p.Prefab).ToList();
            Assert.Contains(prefabs, p => p.name == "Walker");
            Assert.Contains(prefabs, p => p.name == "Watcher");
            Assert.NotNull(prefabs.Single(p => p.name == "Flowerman").GetComponent<BrakenRevamp>());
            Assert.NotNull(prefabs.Single(p => p.name == "Crawler").GetComponent<CrawlerRevamp>());
            Assert.NotNull(prefabs.Single(p => p.name == "SandSpider").GetComponent<SpiderRevamp>());
            Assert.NotNull(prefabs.Single(p => p.name == "Centipede").GetComponent<CentipedeRevamp>());
            Assert.NotNull(prefabs.Single(p => p.name == "DressGirl").GetComponent<DressGirlRevamp>());
            Assert.NotNull(prefabs.Single(p => p.name == "Blob").GetComponent<PullObjects>());
            Assert.NotNull(prefabs.Single(p => p.name == "Teleporter").GetComponent<ShipTeleporterRevamp>());
            Assert.NotNull(prefabs.Single(p => p.name == "RadarBooster").GetComponent<RadarBoosterItemRevamp>());
        }

        [Fact]
        public void ADiskTheBundleLacksIsNotSpawned()
        {
            Game.Start();

            // Asks for a disk name the bundle lacks and expects null back, along with the exact
            // error line in the log.
            Assert.Null(DiversityManager.SpawnDisk("Sub-0", Vector3.zero));
            Assert.Contains("[Error:Diversity Remastered] Disk Sub-0 was not found!", BepInEx.Logging.Logger.Lines);
        }
    }
}
