/*
 * Harmony postfix on the breaker box switch: when power comes back on and both the anger and
 * revamp options are enabled, each revamped Bracken in the scene looks up the player nearest the
 * box. If that player stood within 7 units, the Bracken gains anger, and the box's network owner
 * asks it to check its anger against that player.
 */
using GameNetcodeStuff;
using System.Linq;
using System;
using UnityEngine;
using DiversityRemastered.Misc;
using Unity.Netcode;
using static Terminal;
using HarmonyLib;
using DiversityRemastered.Monsters;

namespace DiversityRemastered.Patches
{
    [HarmonyPatch(typeof(BreakerBox))]
    class BreakerBoxPatch
    {
        [HarmonyPatch(typeof(BreakerBox), "SwitchBreaker")]
        [HarmonyPostfix]
        public static void SwitchBreaker(BreakerBox __instance)
        {
            if (Configuration.brakenAnger.Value)
            {
                if (Configuration.brakenRevamp.Value)
                {
                    // Only switching power on counts; turning it off leaves every Bracken
                    // untouched.
                    if (__instance.isPowerOn)
                    {
                        foreach (BrakenRevamp bracken in UnityEngine.Object.FindObjectsOfType<BrakenRevamp>())
                        {
                          
                            // The nearest-player search repeats for each Bracken, though its
                            // result depends only on the box. For example, players at 12 and 5
                            // units leave closestMag at 5 with the second player chosen.
                            var players = __instance.roundManager.playersManager.allPlayerScripts;
                            // Starting at 100 means players 100 or more units away are never
                            // picked. If nobody is nearer, closestPlayer stays null and closestMag
                            // stays 100, which fails both 7-unit tests below, so CheckAnger is
                            // never passed a null player.
                            float closestMag = 100;

                            PlayerControllerB closestPlayer = null;
                            foreach (var player in players)
                            {
                                if (player != null)
                                {
                                    if (Vector3.Distance(__instance.gameObject.transform.position, player.gameObject.transform.position) < closestMag)
                                    {
                                        closestMag = Vector3.Distance(__instance.gameObject.transform.position, player.gameObject.transform.position);
                                        closestPlayer = player;
                                    }
                                }
                            }

                            if (closestPlayer != null)
                            {
                                Diversity.mls.LogDebug("Closest player from breaker box is: " + closestPlayer.gameObject.name);
                            }

                            // Anger rises by one per qualifying switch and stops increasing once
                            // it reaches angerMax.
                            if (bracken.angerLevel < DiversityManager.angerMax)
                            {
                                if (closestMag < 7f)
                                {
                                    bracken.angerLevel++;
                                }
                            }

                            // The increment runs wherever this postfix fires, but only the box's
                            // owner calls CheckAnger.
                            if (__instance.IsOwner)
                            {
                                if (closestMag < 7f)
                                {
                                    bracken.CheckAnger(closestPlayer);
                                }
                            }
                        }
                    }
                }
            }
        }



    }
}
