/*
 * Before a Crawler's hit is handled, a revamped Crawler that is not on cooldown is flagged as hit
 * and put on cooldown, and its navigation agent's speed and acceleration are recorded.
 */
using DiversityRemastered.Monsters;
using HarmonyLib;

namespace DiversityRemastered.Patches
{
    [HarmonyPatch(typeof(CrawlerAI))]
    class CrawlerAIPatch
    {
        [HarmonyPatch(typeof(CrawlerAI), "HitEnemy")]
        [HarmonyPrefix]
        public static void Slow(CrawlerAI __instance)
        {
            if (Configuration.crawlerRevamp.Value)
            {
                var script = __instance.GetComponent<CrawlerRevamp>();
                if (script != null)
                {
                    // While onCooldown stays true, further hits leave the recorded values
                    // unchanged.
                    if (script.onCooldown == false)
                    {
                        script.hasBeenhit = true;
                        script.onCooldown = true;
                        // As a prefix, this captures the agent values before the original HitEnemy
                        // runs.
                        script.previousAgentSpeed = __instance.agent.speed;
                        script.previousAgentAcceleration = __instance.agent.acceleration;
                       
            

                        // The current values start out equal to the saved previous ones.
                        script.currentAgentSpeed = __instance.agent.speed;
                        script.currentAgentAcceleration = __instance.agent.acceleration;
                    }
                }
            }
        }
    }
}
