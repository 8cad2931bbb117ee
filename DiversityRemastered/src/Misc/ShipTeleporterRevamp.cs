/*
 * Each frame, cancels a normal teleporter's beam-up while the player targeted on the map screen is
 * marked kidnapped or in the stairs by PlayerRevamp; inverse teleporters are left alone.
 */
using DiversityRemastered.Player;
using GameNetcodeStuff;
using UnityEngine;

namespace DiversityRemastered.Misc;

public class ShipTeleporterRevamp : MonoBehaviour
{
    private void Update()
    {
        // Gets out early
        if (!StartOfRound.Instance.mapScreen) return;

        PlayerControllerB playerBeamUp = StartOfRound.Instance.mapScreen.targetedPlayer;
        ShipTeleporter tp = this.gameObject.GetComponent<ShipTeleporter>();

        if (playerBeamUp == null || !tp) return;

        if (!playerBeamUp.gameObject) return;
        if (tp.isInverseTeleporter) return;

        PlayerRevamp p = playerBeamUp.gameObject.GetComponent<PlayerRevamp>();
        if (p != null)
        {
            if (p.kidnapped || p.inStairs)
            {
                // Stops the running beam-up coroutine; because this is checked every frame, one
                // started later is stopped too.
                if(tp.beamUpPlayerCoroutine != null) tp.StopCoroutine(tp.beamUpPlayerCoroutine);
            }
        }
    }
}
