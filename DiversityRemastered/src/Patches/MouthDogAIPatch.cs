/*
 * After each MouthDogAI's Start runs, that dog is appended to DiversityManager.currentDogs.
 */
using HarmonyLib;

namespace DiversityRemastered.Patches
{
    [HarmonyPatch(typeof(MouthDogAI))]
    class MouthDogAIPatch
    {
        [HarmonyPatch(typeof(MouthDogAI), "Start")]
        [HarmonyPostfix]
        public static void Start(MouthDogAI __instance)
        {
            DiversityManager.currentDogs.Add(__instance);
        }
    }
}
