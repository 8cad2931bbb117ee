// Stand-in for the host game: the enemy base (interval AI, behaviour states, moving its agent toward a target, hits and death) and the collision detect that passes a player's touch to it
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public abstract class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public NavMeshAgent agent;
    public Animator creatureAnimator;
    public Transform eye;
    public SkinnedMeshRenderer[] skinnedMeshRenderers = new SkinnedMeshRenderer[0];
    public float AIIntervalTime = 0.2f;
    public int enemyHP = 3;
    public bool isEnemyDead;
    public bool isOutside;
    public GameObject[] allAINodes = new GameObject[0];

    public int currentBehaviourStateIndex;
    public PlayerControllerB targetPlayer;
    public bool movingTowardsTargetPlayer;
    public bool moveTowardsDestination = true;
    public Vector3 destination;
    public bool inSpecialAnimation;
    public PlayerControllerB inSpecialAnimationWithPlayer;

    private float updateDestinationInterval;

    public virtual void Start()
    {
        isOutside = enemyType != null && enemyType.isOutsideEnemy;
        allAINodes = GameObject.FindGameObjectsWithTag(isOutside ? "OutsideAINode" : "AINode");
        destination = transform.position;
        if (RoundManager.Instance != null && !RoundManager.Instance.SpawnedEnemies.Contains(this))
        {
            RoundManager.Instance.SpawnedEnemies.Add(this);
        }
    }

    public virtual void Update()
    {
        if (isEnemyDead)
        {
            return;
        }
        updateDestinationInterval -= Time.deltaTime;
        if (updateDestinationInterval <= 0f)
        {
            updateDestinationInterval = AIIntervalTime;
            DoAIInterval();
        }
    }

    // Each interval the agent heads for the target player, or for the destination.
    public virtual void DoAIInterval()
    {
        if (movingTowardsTargetPlayer && targetPlayer != null)
        {
            destination = targetPlayer.transform.position;
        }
        if (moveTowardsDestination && agent != null && agent.enabled)
        {
            agent.SetDestination(destination);
        }
    }

    public void SetMovingTowardsTargetPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        movingTowardsTargetPlayer = true;
        moveTowardsDestination = true;
    }

    public void SetDestinationToPosition(Vector3 position)
    {
        movingTowardsTargetPlayer = false;
        moveTowardsDestination = true;
        destination = position;
    }

    /// <summary>
    /// Only the local index changes here, while the game's version also sends the state to the
    /// other clients through the server RPC. When this stub is used, a state set by one enemy
    /// instance is not sent anywhere.
    /// </summary>
    public void SwitchToBehaviourState(int stateIndex)
    {
        currentBehaviourStateIndex = stateIndex;
    }

    [ServerRpc(RequireOwnership = false)]
    public void SwitchToBehaviourServerRpc(int stateIndex)
    {
        SwitchToBehaviourClientRpc(stateIndex);
    }

    [ClientRpc]
    public void SwitchToBehaviourClientRpc(int stateIndex)
    {
        SwitchToBehaviourState(stateIndex);
    }

    public void ChangeOwnershipOfEnemy(ulong newOwnerClientId)
    {
        NetworkObject.ChangeOwnership(newOwnerClientId);
    }

    // The living, controlled player nearest to this enemy within range, on its side of the facility walls.
    public PlayerControllerB GetClosestPlayer(float range = float.MaxValue)
    {
        return StartOfRound.Instance.allPlayerScripts
            .Where(x => x.isPlayerControlled && !x.isPlayerDead && x.isInsideFactory != isOutside && Vector3.Distance(x.transform.position, transform.position) <= range)
            .OrderBy(x => Vector3.Distance(x.transform.position, transform.position))
            .FirstOrDefault();
    }

    /// <summary>
    /// This stub's base takes the force from enemyHP and kills the enemy at zero or below. In the
    /// game, the base only plays hit sounds, and each enemy type lowers its own HP.
    /// </summary>
    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (isEnemyDead)
        {
            return;
        }
        enemyHP -= force;
        if (enemyHP <= 0)
        {
            KillEnemy();
        }
    }

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        if (agent != null)
        {
            agent.enabled = false;
        }
        if (destroy)
        {
            Destroy(gameObject);
        }
    }

    // Called when a player's collider enters this enemy's trigger.
    public virtual void OnCollideWithPlayer(Collider other)
    {
    }

    public virtual void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
    }
}

// Beside an enemy's touch trigger (on a child of the enemy): passes a player's touch to the enemy.
public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;

    /// <summary>
    /// This fires once, when the player enters the trigger, while the game's detector works from
    /// OnTriggerStay. Here, a player who stays inside is touched only once, so an enemy's hit
    /// cooldown gives no second hit until that player leaves and enters again.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!mainScript.isEnemyDead && other.CompareTag("Player"))
        {
            mainScript.OnCollideWithPlayer(other);
        }
    }
}
