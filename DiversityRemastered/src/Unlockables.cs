using System.Collections.Generic;
using DiversityRemastered.Patches;
using UnityEngine;

namespace DiversityRemastered
{
    /// <summary>
    /// Ship furniture added by the plug-in. Each item is added once to the game's unlockables list,
    /// and its prefab carries the index it gets there.
    /// </summary>
    public class Unlockables
    {
        public static List<UnlockableItem> RegisteredItems = new List<UnlockableItem>();

        public static void RegisterUnlockables()
        {
            Diversity.mls.LogDebug($"Registering the unlockables...");

            GameObject floppyReader = ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/floppy/FloppyReader.prefab");
            GameNetworkManagerPatch.RegisterPrefab(floppyReader);
            RegisteredItems.Add(new UnlockableItem { unlockableName = "Floppy Reader", prefabObject = floppyReader });

            // The disks are items spawned by name, so their prefabs go to the network too.
            foreach (string disk in new[] { "Never Stopping", "Sub-12", "Sub-30", "Sub-100" })
            {
                GameNetworkManagerPatch.RegisterPrefab(ContentLoader.MainAssets.LoadAsset<GameObject>($"Assets/custom/diversity/floppy/disks/{disk}.prefab"));
            }

            Diversity.mls.LogDebug($"Unlockables are registered!");
        }

        public static void ApplyUnlockables()
        {
            List<UnlockableItem> unlockables = StartOfRound.Instance.unlockablesList.unlockables;
            foreach (UnlockableItem item in RegisteredItems)
            {
                int index = unlockables.FindIndex(x => x.unlockableName == item.unlockableName);
                if (index == -1)
                {
                    unlockables.Add(item);
                    index = unlockables.Count - 1;
                    Diversity.mls.LogDebug($"Added {item.unlockableName} to the unlockables!");
                }
                item.prefabObject.GetComponentInChildren<PlaceableShipObject>().unlockableID = index;
            }
        }
    }
}
