// Stand-in for the host game: the player (health, death and body, teleport, held items, sight, insanity)
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername = "Player";
        public ulong playerClientId;
        public ulong actualClientId;
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public int health = 100;
        public CauseOfDeath causeOfDeath;
        public bool isInsideFactory;
        public float sprintMeter = 1f;
        public float insanityLevel;
        public float maxInsanityLevel = 50f;
        public float fearLevel;
        public int isMovementHindered;
        public float hinderedMultiplier = 1f;
        public int sourcesCausingSinking;
        public float sinkingSpeedMultiplier;
        public float sinkingValue;
        public bool IsInspectingItem;
        public EnemyAI inAnimationWithEnemy;

        public Camera gameplayCamera;
        public Transform thisPlayerBody;
        public Transform playerGlobalHead;
        public Transform localVisor;
        public Transform serverItemHolder;
        public Light helmetLight;
        public Animator mapRadarDotAnimator;

        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public GrabbableObject currentlyHeldObject;
        public GrabbableObject currentlyHeldObjectServer;
        public DeadBodyInfo deadBody;
        public PlayerControllerB spectatedPlayerScript;
        public PlayerActions playerActions;

        private float cameraPitch;

        private void Awake()
        {
            playerActions = new PlayerActions();
            playerActions.Movement.Interact.Enable();
        }

        private void Update()
        {
            if (!isPlayerControlled || isPlayerDead)
            {
                return;
            }
            // Insanity grows while alone inside the facility and wears off in company or outside.
            bool alone = isInsideFactory && !StartOfRound.Instance.allPlayerScripts.Any(x => x != this && x.isPlayerControlled && !x.isPlayerDead && Vector3.Distance(x.transform.position, transform.position) < 15f);
            insanityLevel = Mathf.Clamp(insanityLevel + (alone ? Time.deltaTime : -Time.deltaTime), 0f, maxInsanityLevel);
        }

        /// <summary>
        /// hasDamageSFX, callRPC and fallDamage are accepted but never read, and deathAnimation is
        /// only passed on to KillPlayer, so no hurt sound plays and nothing is sent to other
        /// clients; the game's DamagePlayer plays its damage sound when hasDamageSFX is set and
        /// reports the damage over the network when callRPC is set.
        /// </summary>
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, bool fallDamage = false, Vector3 force = default(Vector3))
        {
            if (isPlayerDead || !isPlayerControlled)
            {
                return;
            }
            health = Mathf.Max(0, health - damageNumber);
            if (health == 0)
            {
                KillPlayer(force, true, causeOfDeath, deathAnimation);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0)
        {
            if (isPlayerDead || !isPlayerControlled)
            {
                return;
            }
            isPlayerDead = true;
            isPlayerControlled = false;
            health = 0;
            this.causeOfDeath = causeOfDeath;
            for (int i = 0; i < ItemSlots.Length; i++)
            {
                if (ItemSlots[i] != null)
                {
                    DropItem(ItemSlots[i], null, transform.position, false);
                }
            }
            if (spawnBody)
            {
                SpawnDeadBody(bodyVelocity);
            }
            spectatedPlayerScript = StartOfRound.Instance.allPlayerScripts.FirstOrDefault(x => x.isPlayerControlled && !x.isPlayerDead);
            StartOfRound.Instance.PlayerHasDied();
        }

        private void SpawnDeadBody(Vector3 bodyVelocity)
        {
            string[] parts = { "Hips", "Spine", "Head", "Arm.L", "Arm.R", "Leg.L", "Leg.R" };
            GameObject body = new GameObject("PlayerRagdoll (" + playerUsername + ")");
            body.transform.position = transform.position;
            body.transform.rotation = transform.rotation;
            deadBody = body.AddComponent<DeadBodyInfo>();
            deadBody.bodyParts = new Rigidbody[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                GameObject part = new GameObject(parts[i]);
                part.transform.SetParent(body.transform, false);
                part.transform.localPosition = new Vector3(0f, 1.6f - i * 0.2f, 0f);
                part.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
                Rigidbody rigidbody = part.AddComponent<Rigidbody>();
                rigidbody.velocity = bodyVelocity;
                deadBody.bodyParts[i] = rigidbody;
            }
            GameObject grab = new GameObject("GrabBody");
            grab.transform.SetParent(body.transform, false);
            deadBody.grabBodyObject = grab.AddComponent<GrabbableObject>();
        }

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f, bool allowInteractTrigger = false, bool enableController = true)
        {
            transform.position = pos;
            if (withRotation)
            {
                transform.rotation = Quaternion.Euler(0f, rot, 0f);
            }
        }

        public bool HasLineOfSightToPosition(Vector3 pos, float width = 45f, int range = 60, float proximityAwareness = -1f)
        {
            Vector3 eye = gameplayCamera.transform.position;
            float distance = Vector3.Distance(eye, pos);
            if (distance >= range)
            {
                return false;
            }
            if (distance >= proximityAwareness && Vector3.Angle(gameplayCamera.transform.forward, pos - eye) > width)
            {
                return false;
            }
            return !Physics.Linecast(eye, pos, StartOfRound.Instance.collidersAndRoomMaskAndDefault);
        }

        public void JumpToFearLevel(float targetFearLevel, bool onlyGoUp = true)
        {
            if (onlyGoUp && targetFearLevel < fearLevel)
            {
                return;
            }
            fearLevel = targetFearLevel;
        }

        // Look input in degrees: x turns the body, y tilts the camera.
        public void CalculateNormalLookingInput(Vector2 inputVector)
        {
            transform.Rotate(new Vector3(0f, inputVector.x, 0f));
            cameraPitch = Mathf.Clamp(cameraPitch - inputVector.y, -80f, 60f);
            gameplayCamera.transform.localEulerAngles = new Vector3(cameraPitch, 0f, 0f);
        }

        // What the player's interact does on an item in reach: it goes to a free slot at once, and into
        // the hand when the grab animation ends.
        public void GrabObject(GrabbableObject item)
        {
            int slot = System.Array.IndexOf(ItemSlots, null);
            if (!item.grabbable || item.isHeld || slot < 0 || isPlayerDead)
            {
                return;
            }
            if (currentlyHeldObjectServer != null)
            {
                currentlyHeldObjectServer.PocketItem();
            }
            ItemSlots[slot] = item;
            item.playerHeldBy = this;
            item.isHeld = true;
            currentlyHeldObjectServer = item;
            currentlyHeldObject = item;
            item.EquipItem();
            StartCoroutine(GrabAnimation(item));
        }

        private IEnumerator GrabAnimation(GrabbableObject item)
        {
            yield return new WaitForSeconds(0.1f);
            if (item.playerHeldBy == this)
            {
                item.parentObject = serverItemHolder;
            }
        }

        public void DiscardHeldObject(bool placeObject = false, NetworkObject parentObjectTo = null, Vector3 placePosition = default(Vector3), bool matchRotationOfParent = true)
        {
            if (currentlyHeldObjectServer == null)
            {
                return;
            }
            DropItem(currentlyHeldObjectServer, parentObjectTo, placeObject ? placePosition : transform.position, matchRotationOfParent);
        }

        private void DropItem(GrabbableObject item, NetworkObject parentObjectTo, Vector3 position, bool matchRotationOfParent)
        {
            ItemSlots[System.Array.IndexOf(ItemSlots, item)] = null;
            if (currentlyHeldObjectServer == item)
            {
                currentlyHeldObjectServer = null;
                currentlyHeldObject = null;
            }
            item.playerHeldBy = null;
            item.isHeld = false;
            item.isPocketed = false;
            item.parentObject = null;
            item.transform.SetParent(parentObjectTo != null ? parentObjectTo.transform : null, true);
            item.transform.position = position;
            if (parentObjectTo != null && matchRotationOfParent)
            {
                item.transform.rotation = parentObjectTo.transform.rotation;
            }
            item.DiscardItem();
        }
    }
}

// The player's generated input actions, as far as they are read.
public class PlayerActions
{
    public MovementActions Movement = new MovementActions();

    public class MovementActions
    {
        public InputAction Interact = new InputAction("Interact");
    }
}

public class DeadBodyInfo : MonoBehaviour
{
    public Rigidbody[] bodyParts;
    public Transform attachedTo;
    public Rigidbody attachedLimb;
    public bool matchPositionExactly;
    public bool canBeGrabbedBackByPlayers = true;
    public GrabbableObject grabBodyObject;

    private void LateUpdate()
    {
        // A body held by something follows it by the attached limb, snapped or eased.
        if (attachedTo == null || attachedLimb == null)
        {
            return;
        }
        Vector3 offset = attachedTo.position - attachedLimb.transform.position;
        transform.position += matchPositionExactly ? offset : offset * Mathf.Clamp01(Time.deltaTime * 10f);
    }

    public void DeactivateBody(bool setActive)
    {
        gameObject.SetActive(setActive);
        grabBodyObject.grabbable = setActive;
        if (!setActive)
        {
            attachedTo = null;
            attachedLimb = null;
        }
    }
}
