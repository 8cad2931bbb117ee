/*
 * Moves a player between the normal level and a maze area on each door use, toggled by the
 * player's PlayerRevamp flags. Entering saves the position in a static field, plays the maze audio
 * and teleports to the maze start tile's StartPoint. Leaving the maze returns to that saved
 * position; leaving the stairs sends the player to a random dungeon Door and flags the
 * StairsManager.
 */
using DiversityRemastered.Player;
using DunGen;
using GameNetcodeStuff;
using UnityEngine;
using Unity.Netcode;
using DiversityRemastered.Misc;

namespace DiversityRemastered.Misc
{
    public class WalkerDoor : MonoBehaviour
    {
        /// <summary>
        /// One value shared by every door instance; each entry into the maze overwrites it, so an
        /// exit returns to the most recent entry point.
        /// </summary>
        public static Vector3 lastPos = Vector3.zero;

        public void UseDoor(PlayerControllerB player)
        {
            if (player != null)
            {
                PlayerRevamp playerRevamp = player.GetComponent<PlayerRevamp>();

                // The blink runs on every use, entering or leaving, as a coroutine on this door.
                StartCoroutine(DiversityManager.Blink());

                // Either flag leads to the exit branch; inMaze is cleared in both cases, and
                // inStairs picks the destination.
                if (playerRevamp.inMaze || playerRevamp.inStairs)
                {
                    playerRevamp.inMaze = false;
                    DiversityManager.mazeAudio.Stop();
                    if (playerRevamp.inStairs)
                    {
                        Diversity.mls.LogDebug($"Was in the stairs!");
                        Door[] doors = FindObjectsOfType<Door>();
                        // The int overload of Random.Range excludes its max, so the index runs 0
                        // to Length-1; at least one Door must exist.
                        Door randomDoor = doors[UnityEngine.Random.Range(0, doors.Length)];
                        // Adding forward places the player one unit in front of the door rather
                        // than inside it.
                        player.TeleportPlayer(randomDoor.transform.position + randomDoor.transform.forward, false, 0f, false, true);
                        Diversity.mls.LogDebug($"Teleporting back to a random door!");
                        playerRevamp.inStairs = false;
                        StairsManager stairs = FindObjectOfType<StairsManager>();
                        if (stairs)
                        {
                            stairs.hasLeft = true;
                        }
                    }
                    else
                    {
                        Diversity.mls.LogDebug($"Was in the maze!");
                        player.TeleportPlayer(lastPos, false, 0f, false, true);
                        Diversity.mls.LogDebug($"Teleporting back to the door!");
                    }
                }
                else
                {
                    // Uses real time since startup, so the recorded entry time is unaffected by
                    // time scale.
                    playerRevamp.mazeInterval = Time.realtimeSinceStartup;
                    playerRevamp.inMaze = true;
                    DiversityManager.mazeAudio.Play();
                    lastPos = player.transform.position;
                    player.TeleportPlayer(DiversityManager.startTile.transform.Find("StartPoint").position, false, 0f, false, true);
                    Diversity.mls.LogDebug($"Teleporting to the maze!");
                }
            }
        }


    }
}
