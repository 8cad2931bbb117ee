using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Unity.Netcode;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DiversityRemastered.Tests
{
    /// <summary>
    /// Starts the game the way the Host does: the loader starts the plug-in (once per process, as
    /// the patches go in once), then each test gets the game's world anew and the ship's start.
    /// </summary>
    public static class Game
    {
        private static bool loaded;

        public static void Start()
        {
            Engine.Reset();
            if (!loaded)
            {
                Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "diversity-tests-" + Environment.ProcessId);
                Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "DiversityRemastered.dll"));
                loaded = true;
            }
            GameWorld.BuildNetwork();
            Engine.Frame();
            NetworkManager.Singleton.StartHost();
            GameWorld.BuildShip();
            Engine.Frame();
        }
    }
}
