// Stand-in for the host game: ship furniture placement, the ship teleporter and interactable triggers
using System;
using System.Collections;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Events;

public class PlaceableShipObject : MonoBehaviour
{
    public int unlockableID;
    public GameObject mainMesh;
}

// Keeps furniture at its offsets in the ship's space.
public class AutoParentToShip : MonoBehaviour
{
    public Vector3 positionOffset;
    public Vector3 rotationOffset;
    private Vector3 startingPositionOffset;
    private Vector3 startingRotationOffset;

    private void Start()
    {
        startingPositionOffset = positionOffset;
        startingRotationOffset = rotationOffset;
    }

    private void LateUpdate()
    {
        Transform ship = StartOfRound.Instance.elevatorTransform;
        transform.position = ship.TransformPoint(positionOffset);
        transform.rotation = ship.rotation * Quaternion.Euler(rotationOffset);
    }

    public void ResetPlacement()
    {
        positionOffset = startingPositionOffset;
        rotationOffset = startingRotationOffset;
    }
}

// Beams the player shown on the ship's monitor back onto the teleporter a few seconds after the button.
public class ShipTeleporter : MonoBehaviour
{
    public bool isInverseTeleporter;
    public float beamUpTime = 3f;
    public Coroutine beamUpPlayerCoroutine;

    public void PressTeleportButtonOnLocalClient()
    {
        PlayerControllerB player = StartOfRound.Instance.mapScreen.targetedPlayer;
        if (isInverseTeleporter || player == null)
        {
            return;
        }
        if (beamUpPlayerCoroutine != null)
        {
            StopCoroutine(beamUpPlayerCoroutine);
        }
        beamUpPlayerCoroutine = StartCoroutine(beamUpPlayer(player));
    }

    private IEnumerator beamUpPlayer(PlayerControllerB player)
    {
        yield return new WaitForSeconds(beamUpTime);
        if (!player.isPlayerDead)
        {
            player.TeleportPlayer(transform.position);
            player.isInsideFactory = false;
        }
        beamUpPlayerCoroutine = null;
    }
}

[Serializable]
public class InteractEvent : UnityEvent<PlayerControllerB>
{
}

public class InteractTrigger : MonoBehaviour
{
    public bool interactable = true;
    public InteractEvent onInteract = new InteractEvent();

    // A player interacts: the listeners get that player.
    public void Interact(Transform playerTransform)
    {
        if (!interactable)
        {
            return;
        }
        onInteract.Invoke(playerTransform.GetComponent<PlayerControllerB>());
    }
}
