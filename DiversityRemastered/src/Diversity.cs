/*
 * Plugin entry point: on Awake it stores the logger, binds the settings, loads the bundles, runs
 * this assembly's static initializer methods by reflection, applies every Harmony patch in the
 * assembly, then registers enemies and unlockables. Later steps read the config entries and
 * bundles set by earlier ones, so this order must hold.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace DiversityRemastered
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Diversity : BaseUnityPlugin
    {
        public const string GUID = "DiversityRemastered";
        public const string NAME = "Diversity Remastered";
        public const string VERSION = "3.0.0";

        public static ManualLogSource mls;

        private void Awake()
        {
            mls = Logger;

            Configuration.Bind(Config);
            ContentLoader.Load();

            // The engine only runs these for its own assemblies, so the RPC tables are filled here.
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                    {
                        // Invoking with no arguments fits only parameterless methods; a marked
                        // method with parameters would make Invoke throw.
                        method.Invoke(null, null);
                    }
                }
            }

            new Harmony(GUID).PatchAll();

            Enemies.Setup();
            Unlockables.RegisterUnlockables();

            mls.LogInfo($"{NAME} {VERSION} is loaded!");
        }
    }
}
