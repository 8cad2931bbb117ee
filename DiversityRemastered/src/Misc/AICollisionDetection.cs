/*
 * Relays hits and trigger contacts on an enemy's collider to the DiversityAI in mainScript,
 * passing itself so the AI can tell which of its colliders was struck or touched.
 */
using DiversityRemastered.Monsters;
using GameNetcodeStuff;
using System;
using UnityEngine;
using Random = System.Random;


namespace DiversityRemastered.Misc
{
    public class AICollisionDetection : MonoBehaviour, IHittable
    {
        [HideInInspector]
        public DiversityAI mainScript;
        public string? sourceName;
        public bool recieveDamage = true;
        /// <summary>
        /// Always reports the hit as taken and forwards the player and force unchanged to
        /// mainScript.OnHit.
        /// </summary>
        public bool Hit(int force, Vector3 hitDirection, PlayerControllerB? player = null, bool playHitSFX = false,
            int hitID = -1)
        {
            mainScript.OnHit(player, force, this);
            return true;
        }

        /// <summary>
        /// Every trigger contact is logged. Only colliders with a player controller reach the AI,
        /// and only when mainScript is set.
        /// </summary>
        private void OnTriggerEnter(Collider col)
        {
            Debug.Log("Diversity AI collision detection: " + col.gameObject.name);

            if (col.gameObject.TryGetComponent(out PlayerControllerB player))
            {
                if (mainScript) mainScript.OnPlayerCollide(player, this);
            }
        }
    }
}
