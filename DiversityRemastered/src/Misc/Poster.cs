/*
 * Toggles a player into inspecting the poster: the collider is disabled and the player is made to
 * look at it. Update ends the inspection by calling Use again once the player is 4 units away.
 */
using DiversityRemastered.Player;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Misc;

public class Poster : MonoBehaviour
{
    private PlayerControllerB player = null;
    private bool beingUsed = false;
    private void Update()
    {
        if (player != null)
        {
            if(Vector3.Distance(transform.position, player.transform.position) >= 4)
            {
                Use(player);
            }
        }
    }

    public void Use(PlayerControllerB user)
    {
        // Users without a PlayerRevamp component are ignored, and nothing toggles.
        if (user.TryGetComponent(out PlayerRevamp playerRevamp))
        {
            beingUsed = !beingUsed;
            if (beingUsed)
                player = user;
            else
                player = null;

            if (TryGetComponent(out MeshCollider col))
            {
                col.enabled = !beingUsed;
            }
            user.IsInspectingItem = beingUsed;
            playerRevamp.forceLook = beingUsed;
            playerRevamp.forceLookPosition = transform.position;
        }
    }
}
