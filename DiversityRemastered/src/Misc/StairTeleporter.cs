/*
 * A trigger volume on the stairs: when the physics box of the manager's own player enters it, the
 * player is moved vertically by offset, offsetFloor is added to the manager's floor, the direction
 * is recorded, and StairsManager.SetFloor applies the new floor.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace DiversityRemastered.Misc
{
    public class StairTeleporter : MonoBehaviour
    {
        public StairsManager manager;
        public float offset;
        public bool floorIgnore = false;
        public int floorIndex = 0;
        public int offsetFloor = 0;

        private int floorSeed = 0;

        private bool triggered;
        private void OnTriggerEnter(Collider col)
        {
            if (triggered) return;
            triggered = true;
            if (col.gameObject.name == "PlayerPhysicsBox")
            {
                var player = col.transform.parent.GetComponent<PlayerControllerB>();
                if (!player) return;
                if (player == manager.player)
                {
                    // Teleporting is skipped only when floorIgnore is set and the manager is
                    // currently on floorIndex.
                    if (!floorIgnore || floorIndex != manager.floor)
                    {
                        var pos = player.transform.position + new Vector3(0, offset, 0);
                        player.TeleportPlayer(pos);
                        manager.floor += offsetFloor;
                        // A negative offsetFloor sets goingUp, which SetFloor reads to decide
                        // whether the floor's jumpscares start marked as triggered.
                        if (offsetFloor < 0)
                        {
                            manager.goingUp = true;
                        }
                        else
                        {
                            manager.goingUp = false;
                        }

                        manager.SetFloor();
                    }
                }
            }
            triggered = false;
        }
    }
}
