/*
 * Applies a temporary slow to the CrawlerAI's NavMesh agent while hasBeenhit is true. For up to 2
 * s, speed eases from previousAgentSpeed reduced by slowAmount back to previousAgentSpeed,
 * acceleration eases toward previousAgentAcceleration plus 5, and both are written to the agent
 * each frame. The previous values are read as the baseline, so they need to hold the agent's
 * normal values when hasBeenhit is set. A separate onCooldown timer ends the slow after 2 s and
 * clears itself after 3 s.
 */
using UnityEngine;

namespace DiversityRemastered.Monsters
{
    public class CrawlerRevamp : MonoBehaviour
    {
        public bool onCooldown = false;
        public bool hasBeenhit = false;
        private CrawlerAI crawler;
        
        public float previousAgentSpeed = 0;
        public float previousAgentAcceleration = 0;
        public float currentAgentSpeed = 0;
        public float currentAgentAcceleration = 0;

        /// <summary>
        /// slowAmount is static, shared by every crawler and read once when the class is first
        /// used, so later config changes are not seen.
        /// </summary>
        private static float slowAmount = Configuration.crawlerSlowAmount.Value;
        private float timeElapsed = 0;
        private float cooldown = 0f;
        
        

        void Start()
        {
            crawler = gameObject.GetComponent<CrawlerAI>();
        }

        void Update()
        {
            if (crawler)
            {
                if (hasBeenhit)
                {
                    if (timeElapsed < 2)
                    {
                        // Example: previous speed 10 and slowAmount 0.5 give Lerp(5, 10, 0.5) =
                        // 7.5 at timeElapsed 1. With slowAmount 1, the speed starts at 0.
                        currentAgentSpeed = Mathf.Lerp(previousAgentSpeed - (previousAgentSpeed * slowAmount) , previousAgentSpeed, timeElapsed / 2);
                        currentAgentAcceleration = Mathf.Lerp(previousAgentAcceleration - (previousAgentAcceleration * slowAmount), previousAgentAcceleration + 5, timeElapsed / 2);
                        timeElapsed += Time.deltaTime;
                    }
                    else
                    {
                        // Past 2 s both values snap back, so acceleration drops from near
                        // previous+5 to previous.
                        currentAgentSpeed = previousAgentSpeed;
                        currentAgentAcceleration = previousAgentAcceleration;
                    }
                    
                    // With slowAmount 0 the Lerp already returns previousAgentSpeed, so the slow
                    // ends on its first frame.
                    if (currentAgentSpeed == previousAgentSpeed)
                    {
                        hasBeenhit = false;
                    }
                    
                    // The agent is only written to while hasBeenhit is true; otherwise its values
                    // are left as they are.
                    crawler.agent.speed = currentAgentSpeed;
                    crawler.agent.acceleration = currentAgentAcceleration;
                }
                    
                if (onCooldown)
                {
                    cooldown += Time.deltaTime;
                }

                // After 2 s of cooldown the slow ends and its timer resets; after 3 s the
                // cooldown itself clears.
                if (onCooldown && cooldown > 2f)
                {
                    if (hasBeenhit)
                    {
                        Diversity.mls.LogDebug("Crawler debuff hit is over.");
                        hasBeenhit = false;
                        timeElapsed = 0f;
                    }
                }
                
                if (onCooldown && cooldown > 3f)
                {
                    Diversity.mls.LogDebug("Crawler debuff cooldown is over.");
                    onCooldown = false;
                    cooldown = 0f;
                }
            }
        }
    }
}
