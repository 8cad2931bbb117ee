/*
 * Copies the CentipedeAI's clinging state into clinging each frame. Once clicks reaches
 * Configuration.clickAmount, it resets the counter and detaches the centipede through both
 * stop-clinging RPCs.
 */
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Monsters
{
    public class CentipedeRevamp : MonoBehaviour
    {
        public bool clinging = false;
        public int clicks = 0;

        private CentipedeAI centipede;
        void Start()
        {
            centipede = gameObject.GetComponent<CentipedeAI>();
        }

        void Update()
        {   
            if (centipede.clingingToPlayer != null)
            {
                clinging = true;
            }
            else
            {
                clinging = false;
            }

            // This threshold check runs every frame, whether or not the centipede is clinging.
            if (clicks >= Configuration.clickAmount.Value)
            {
                //STOP FOR ALL CLIENTS, AND THE SERVER
                clicks = 0;
                clinging = false;
                centipede.StopClingingServerRpc(false);
                centipede.StopClingingClientRpc(false);
            }
        }
    }
}
