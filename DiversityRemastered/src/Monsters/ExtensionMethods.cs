/*
 * Maps a value linearly from one range to another, unclamped: 5 from 0–10 onto 0–100 gives 50.
 */
using UnityEngine;
using UnityEngine.AI;
using GameNetcodeStuff;
using Unity.Netcode;

namespace DiversityRemastered.Monsters
{
    public static class ExtensionMethods
    {
        public static float Remap(this float value, float from1, float to1, float from2, float to2)
        {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }
}
