/*
 * Before SandSpiderAI.HitEnemy, the spider's speeds are saved into its SpiderRevamp and a slow
 * starts, if the spider revamp is enabled and no cooldown is running. The prefix returns void, so
 * HitEnemy still runs.
 */
using DiversityRemastered.Monsters;
using HarmonyLib;

namespace DiversityRemastered.Patches
{
    [HarmonyPatch(typeof(SandSpiderAI))]
    class SandSpiderAIPatch
    {
        [HarmonyPatch(typeof(SandSpiderAI), "HitEnemy")]
        [HarmonyPrefix]
        public static void Slow(SandSpiderAI __instance)
        {
            if (Configuration.spiderRevamp.Value)
            {
                var script = __instance.GetComponent<SpiderRevamp>();
                if (script != null && script.onCooldown == false)
                {
                    // onCooldown makes later hits do nothing until SpiderRevamp.Update clears it,
                    // three seconds into the cooldown.
                    script.hasBeenhit = true;
                    script.onCooldown = true;
                    script.previousAgentSpeed = __instance.agent.speed;
                    script.previousSpiderSpeed = __instance.spiderSpeed;
                    // The current speeds start equal to the saved full speeds, and Update replaces
                    // them with slowed values on its next frame.
                    script.currentAgentSpeed = __instance.agent.speed;
                    script.currentSpiderSpeed = __instance.spiderSpeed;
                }
            }
        }
    }
}
