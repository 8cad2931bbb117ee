using System.IO;
using System.Linq;
using BepInEx;
using DiversityRemastered.Monsters;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace DiversityRemastered.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void StartLoadsSettingsBundlesAndAddsTheRevamps()
        {
            Game.Start();

            Assert.Contains("CrawlerRevamp = true", File.ReadAllText(Directory.GetFiles(Paths.ConfigPath, "*.cfg").Single()));
            Assert.NotNull(ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/eerie1.ogg"));
            var prefabs = NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs.Select(p => p.Prefab).ToList();
            Assert.Contains(prefabs, p => p.name == "Walker");
            Assert.NotNull(prefabs.Single(p => p.name == "Crawler").GetComponent<CrawlerRevamp>());
            Assert.NotNull(prefabs.Single(p => p.name == "Flowerman").GetComponent<BrakenRevamp>());
        }
    }
}
