/*
 * Slows a sand spider for a moment and lets its speed recover over one second, with a three-second
 * cooldown. Setting hasBeenhit starts the slow and onCooldown starts the timer, and the previous
 * speeds must already hold the full speeds. Each frame, Update writes the eased speeds to both the
 * spider and its navigation agent and sets the animator's moving flag, while the cooldown ends the
 * slow after one second and clears itself after three.
 */
using Unity.Netcode;
using GameNetcodeStuff;
using DiversityRemastered.Patches;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.AI;

namespace DiversityRemastered.Monsters
{
    public class SpiderRevamp: MonoBehaviour
    {
        /// <summary>
        /// Fraction of speed taken away when a slow starts, read once from configuration and shared
        /// by every spider; 0.25 turns speed 4 into 3.
        /// </summary>
        private static float slowAmount = Configuration.spiderSlowAmount.Value;
        private float timeElapsed = 0f;
        private float cooldown = 0f;
        public bool onCooldown = false;
        public bool hasBeenhit = false;

        private SandSpiderAI spider;


        public float previousAgentSpeed = 0f;
        public float previousSpiderSpeed = 0f;
        public float currentAgentSpeed = 0f;
        public float currentSpiderSpeed = 0f;
        

        private void Start()
        {
            spider = this.gameObject.GetComponent<SandSpiderAI>();
        }

        private void Update()
        {
            if (spider)
            {
                if (hasBeenhit)
                {
                    if (timeElapsed < 1f)
                    {
                        // Each frame lerps from the full speed cut by slowAmount toward the full
                        // speed, weighted by time elapsed over one second. With speed 4,
                        // slowAmount 0.5 and no time elapsed, this gives 2.
                        currentSpiderSpeed = Mathf.Lerp(previousSpiderSpeed - previousSpiderSpeed * slowAmount, previousSpiderSpeed, timeElapsed / 1f);
                        currentAgentSpeed = Mathf.Lerp(previousAgentSpeed - previousAgentSpeed * slowAmount, previousAgentSpeed, timeElapsed / 1f);
                        timeElapsed += Time.deltaTime;
                    }
                    else
                    {
                        // Once a full second has passed, snap to the full speeds so that the
                        // equality check below can end the slow.
                        currentSpiderSpeed = previousSpiderSpeed;
                        currentAgentSpeed = previousAgentSpeed;
                    }

                    // With slowAmount 0 the eased speed already equals the full speed, so the slow
                    // ends on its first frame.
                    if (currentSpiderSpeed == previousSpiderSpeed)
                    {
                        hasBeenhit = false;
                    }

                    spider.spiderSpeed = currentSpiderSpeed;
                    spider.agent.speed = currentAgentSpeed;

                    // The animator shows movement only for a positive speed, so a spider whose
                    // full speed is 0 stays still.
                    if (currentSpiderSpeed > 0f)
                    {
                        spider.creatureAnimator.SetBool("moving", true);
                    }
                    else
                    {
                        spider.creatureAnimator.SetBool("moving", false);
                    }
                }

                if (onCooldown)
                {
                    cooldown += Time.deltaTime;
                }

                // One second into the cooldown, end a slow that is still running and reset its
                // timer.
                if (onCooldown && cooldown > 1f)
                {
                    if (hasBeenhit)
                    {
                        Diversity.mls.LogDebug("Spider debuff hit is over.");
                        hasBeenhit = false;
                        timeElapsed = 0f;
                    }
                }

                // The slow has ended by this point, and resetting the counter lets the next
                // cooldown count again from zero.
                if (onCooldown && cooldown > 3f)
                {
                    Diversity.mls.LogDebug("Spider debuff cooldown is over.");
                    onCooldown = false;
                    cooldown = 0f;
                }
            }
        }
    }
}
