/*
 * A Harmony patch class for Terminal that declares no patch methods.
 */
using BepInEx.Bootstrap;
using DunGen;
using GameNetcodeStuff;
using Unity;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Patches;

[HarmonyLib.HarmonyPatch(typeof(Terminal))]
class TerminalPatch
{
    
}
