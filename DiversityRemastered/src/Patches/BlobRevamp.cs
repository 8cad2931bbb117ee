/*
 * Each collider tagged PhysicsProp that enters this trigger is added once to the props list of the
 * linked PullObjects; pull is read without a null check, so it has to be set before any prop
 * arrives.
 */
using GameNetcodeStuff;
using System.Linq;
using System;
using UnityEngine;
using DiversityRemastered.Misc;
using Unity.Netcode;
using DiversityRemastered.Monsters;

namespace DiversityRemastered.Patches
{
    public class BlobRevamp : MonoBehaviour
    {
        public PullObjects pull;

        void OnTriggerEnter(Collider col)
        {
            if(col.gameObject.CompareTag("PhysicsProp"))
            {
                // A prop that leaves and re-enters the trigger is listed only once.
                if (!pull.props.Contains(col.gameObject))
                {
                    pull.props.Add(col.gameObject);
                }
            }
        }
    }
}
