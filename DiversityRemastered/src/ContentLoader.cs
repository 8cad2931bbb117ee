/*
 * Loads the two asset bundles stored beside the plugin's own assembly file and keeps them in
 * static fields for the other classes to load assets from.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace DiversityRemastered
{
    public static class ContentLoader
    {
        public static AssetBundle MainAssets;
        public static AssetBundle extraAssets;

        public static void Load()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            MainAssets = AssetBundle.LoadFromFile(Path.Combine(folder, "MainAssets"));
            extraAssets = AssetBundle.LoadFromFile(Path.Combine(folder, "extraAssets"));

            // A failed load leaves null in its field while the other bundle stays loaded; only an
            // error is logged.
            if (MainAssets == null || extraAssets == null)
            {
                Diversity.mls.LogError("Failed to load the asset bundles!");
                return;
            }
            Diversity.mls.LogDebug("Asset bundles loaded!");
        }
    }
}
