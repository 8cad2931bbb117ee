// Stand-in for the host game: grabbable items (held, pocketed, dropped, following their parent) and the items the plug-in reads
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    public bool grabbable = true;
    public bool grabbableToEnemies = true;
    public bool isHeld;
    public bool isPocketed;
    public bool isBeingUsed;
    public bool isInShipRoom;
    public bool isInElevator;
    public PlayerControllerB playerHeldBy;
    // While set, the item sits on this transform (a hand, a holder).
    public Transform parentObject;

    public virtual void Start()
    {
    }

    public virtual void LateUpdate()
    {
        if (parentObject != null)
        {
            transform.position = parentObject.position;
            transform.rotation = parentObject.rotation;
        }
    }

    public virtual void EquipItem()
    {
        isPocketed = false;
        gameObject.SetActive(true);
    }

    // Into a pocket: hidden until equipped again.
    public virtual void PocketItem()
    {
        isPocketed = true;
        gameObject.SetActive(false);
    }

    public virtual void DiscardItem()
    {
        gameObject.SetActive(true);
    }
}

public class WalkieTalkie : GrabbableObject
{
    // What the walkie-talkie plays out loud when a transmission comes in.
    public AudioSource target;
}

public class FlashlightItem : GrabbableObject
{
    public int flashlightTypeID;
    public Light flashlightBulb;
}

public class RadarBoosterItem : GrabbableObject
{
    public bool radarEnabled;

    public void EnableRadarBooster(bool enable)
    {
        radarEnabled = enable;
        isBeingUsed = enable;
    }
}
