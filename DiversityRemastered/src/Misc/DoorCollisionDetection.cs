/*
 * Passes door contacts to LongBoiAI.OnCollideWithDoor. This happens only for
 * InteractTrigger-tagged colliders under an object named DoorMesh, and only when the collider has
 * an InteractTrigger and its parent an Animator; anything else is ignored.
 */
using DiversityRemastered.Monsters;
using UnityEngine;

namespace DiversityRemastered.Misc
{
    public class DoorCollisionDetection : MonoBehaviour
    {
        public LongBoiAI mainScript;

        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("InteractTrigger"))
            {
                if (other.transform.parent.name == "DoorMesh")
                {
                    Diversity.mls.LogDebug(mainScript.enemyType.name + " collided with a door!");
                    
                    var doorTrigger = other.gameObject.GetComponent<InteractTrigger>();
                    var doorAnimator = other.transform.parent.gameObject.GetComponent<Animator>();
                    
                    if (!doorTrigger || !doorAnimator) return;

                    mainScript.OnCollideWithDoor(doorTrigger);
                }
            }
        }
    }
}
