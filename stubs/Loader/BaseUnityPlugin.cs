// Stand-in for BepInEx: the plug-in base class, its attribute and the folder of config files.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ConfigFile config;
        private ManualLogSource logger;

        private BepInPlugin Metadata => GetType().GetCustomAttribute<BepInPlugin>();

        public ConfigFile Config => config ?? (config = new ConfigFile(Path.Combine(Paths.ConfigPath, Metadata.GUID + ".cfg")));

        protected ManualLogSource Logger => logger ?? (logger = BepInEx.Logging.Logger.CreateLogSource(Metadata.Name));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        public string Name { get; }

        /// <summary>
        /// This stub drops the Version argument, while the BepInEx attribute keeps it as a parsed
        /// Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}
