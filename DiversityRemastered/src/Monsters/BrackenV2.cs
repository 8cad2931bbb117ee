/*
 * Moves along its local forward axis at 8 units per second while move is true. On trigger contact
 * it kills a player whose physics box it touches, or switches off the "lights" bool of a room
 * collider's parent animator.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Monsters;

public class BrackenV2 : MonoBehaviour
{
    public bool move = false;
    
    private void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.name == "PlayerPhysicsBox")
        {
            // The PlayerControllerB is looked up on the physics box's direct parent, with no null
            // check.
            PlayerControllerB player = col.transform.parent.GetComponent<PlayerControllerB>();
            Diversity.mls.LogDebug("BrakenV2 collided with a player!");
            player.KillPlayer(Vector3.back * 4, false);
        }
        else if (col.gameObject.name == "RoomCollider")
        {
            Animator light = col.gameObject.transform.parent.GetComponent<Animator>();
            if (light == null) return;
            light.SetBool("lights", false);
        }
    }

    void Update()
    {
        if (move)
        {
            transform.Translate(Vector3.forward * 8 * Time.deltaTime);
        }
    }
}
