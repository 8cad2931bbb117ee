// Stand-in for the host game: the vanilla enemies the plug-in reworks, each with a plain behaviour of its kind
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

// The bracken: stalks the nearest player, kills by strangling on contact, and can be angered for a time.
public class FlowermanAI : EnemyAI
{
    public bool inKillAnimation;
    public bool isInAngerMode;
    public float angerTimer;
    public float normalSpeed = 6f;
    public float angerSpeed = 9f;

    public override void DoAIInterval()
    {
        if (inKillAnimation)
        {
            return;
        }
        if (targetPlayer == null || targetPlayer.isPlayerDead || !targetPlayer.isPlayerControlled)
        {
            PlayerControllerB closest = GetClosestPlayer();
            if (closest != null)
            {
                SetMovingTowardsTargetPlayer(closest);
            }
        }
        base.DoAIInterval();
    }

    public override void Update()
    {
        base.Update();
        if (isInAngerMode)
        {
            angerTimer -= Time.deltaTime;
            if (angerTimer <= 0f)
            {
                isInAngerMode = false;
                agent.speed = normalSpeed;
                SwitchToBehaviourState(0);
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void EnterAngerModeServerRpc(float angerTime)
    {
        EnterAngerModeClientRpc(angerTime);
    }

    [ClientRpc]
    public void EnterAngerModeClientRpc(float angerTime)
    {
        isInAngerMode = true;
        angerTimer = angerTime;
        agent.speed = angerSpeed;
        SwitchToBehaviourState(2);
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        if (player != null && player.isPlayerControlled && !player.isPlayerDead && !inKillAnimation)
        {
            KillPlayerAnimationClientRpc((int)player.playerClientId);
        }
    }

    [ClientRpc]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayerAnimationClientRpc(int playerObjectId)
    {
        inKillAnimation = true;
        inSpecialAnimation = true;
        inSpecialAnimationWithPlayer = StartOfRound.Instance.allPlayerScripts[playerObjectId];
        agent.isStopped = true;
        StartCoroutine(killAnimation());
    }

    // The strangling: the player dies after a moment and the bracken lets go.
    public IEnumerator killAnimation()
    {
        yield return new WaitForSeconds(0.5f);
        if (inSpecialAnimationWithPlayer != null)
        {
            inSpecialAnimationWithPlayer.KillPlayer(Vector3.zero, true, CauseOfDeath.Strangulation);
        }
        yield return new WaitForSeconds(1f);
        FinishKillAnimation(true);
    }

    public void FinishKillAnimation(bool carryingBody)
    {
        inKillAnimation = false;
        inSpecialAnimation = false;
        inSpecialAnimationWithPlayer = null;
        targetPlayer = null;
        movingTowardsTargetPlayer = false;
        agent.isStopped = false;
        SwitchToBehaviourState(carryingBody ? 1 : 0);
    }
}

// The thumper: charges the nearest player in range and hits hard on contact.
public class CrawlerAI : EnemyAI
{
    private float timeSinceHittingPlayer = 1f;

    public override void Update()
    {
        base.Update();
        timeSinceHittingPlayer += Time.deltaTime;
    }

    public override void DoAIInterval()
    {
        PlayerControllerB closest = GetClosestPlayer(30f);
        if (closest != null)
        {
            SetMovingTowardsTargetPlayer(closest);
            SwitchToBehaviourState(1);
        }
        base.DoAIInterval();
    }

    // A hit makes it turn on whoever hit it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
        if (!isEnemyDead && playerWhoHit != null)
        {
            SetMovingTowardsTargetPlayer(playerWhoHit);
            SwitchToBehaviourState(1);
        }
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        if (player != null && timeSinceHittingPlayer > 0.65f)
        {
            timeSinceHittingPlayer = 0f;
            player.DamagePlayer(40, true, true, CauseOfDeath.Mauling);
        }
    }
}

// The spider: walks at its own speed, chases players near it and bites on contact.
public class SandSpiderAI : EnemyAI
{
    public float spiderSpeed = 4.25f;
    private float timeSinceHittingPlayer = 1f;

    public override void Update()
    {
        base.Update();
        timeSinceHittingPlayer += Time.deltaTime;
        if (!isEnemyDead)
        {
            agent.speed = spiderSpeed;
        }
    }

    public override void DoAIInterval()
    {
        PlayerControllerB closest = GetClosestPlayer(20f);
        if (closest != null)
        {
            SetMovingTowardsTargetPlayer(closest);
            SwitchToBehaviourState(2);
        }
        base.DoAIInterval();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
        if (!isEnemyDead && playerWhoHit != null)
        {
            SetMovingTowardsTargetPlayer(playerWhoHit);
            SwitchToBehaviourState(2);
        }
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        if (player != null && timeSinceHittingPlayer > 1f)
        {
            timeSinceHittingPlayer = 0f;
            player.DamagePlayer(90, true, true, CauseOfDeath.Mauling);
        }
    }
}

// The snare flea: crawls to a player, clings to the head and chokes until shaken off or the player dies.
public class CentipedeAI : EnemyAI
{
    public PlayerControllerB clingingToPlayer;
    private float damageTimer;

    public override void DoAIInterval()
    {
        if (clingingToPlayer != null)
        {
            return;
        }
        PlayerControllerB closest = GetClosestPlayer();
        if (closest != null)
        {
            SetMovingTowardsTargetPlayer(closest);
        }
        base.DoAIInterval();
    }

    public override void Update()
    {
        base.Update();
        if (clingingToPlayer == null || isEnemyDead)
        {
            return;
        }
        if (clingingToPlayer.isPlayerDead)
        {
            StopClingingClientRpc(true);
            return;
        }
        // It covers the face: the head inside its reach, its body (a metre up) right before the eyes.
        Transform head = clingingToPlayer.gameplayCamera.transform;
        transform.position = head.position + head.forward * 0.45f - Vector3.up;
        damageTimer += Time.deltaTime;
        if (damageTimer >= 1f)
        {
            damageTimer = 0f;
            clingingToPlayer.DamagePlayer(10, true, true, CauseOfDeath.Suffocation);
        }
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        if (player != null && clingingToPlayer == null && player.isPlayerControlled && !player.isPlayerDead)
        {
            clingingToPlayer = player;
            damageTimer = 0f;
            agent.enabled = false;
            SwitchToBehaviourState(2);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void StopClingingServerRpc(bool playerDead)
    {
        StopClingingClientRpc(playerDead);
    }

    // Let go: it drops in front of the player and crawls off.
    [ClientRpc]
    public void StopClingingClientRpc(bool playerDead)
    {
        if (clingingToPlayer == null)
        {
            return;
        }
        transform.position = clingingToPlayer.transform.position + clingingToPlayer.transform.forward;
        clingingToPlayer = null;
        movingTowardsTargetPlayer = false;
        targetPlayer = null;
        agent.enabled = true;
        SwitchToBehaviourState(playerDead ? 0 : 1);
    }
}

// The ghost girl: haunts one player unseen (state 0), then chases and kills them (state 1) for a while.
public class DressGirlAI : EnemyAI
{
    public PlayerControllerB hauntingPlayer;
    public float timeBeforeChase = 30f;
    public float chaseDuration = 20f;
    private float stateTimer;

    public override void DoAIInterval()
    {
        if (hauntingPlayer == null || hauntingPlayer.isPlayerDead || !hauntingPlayer.isPlayerControlled)
        {
            PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts.Where(x => x.isPlayerControlled && !x.isPlayerDead).ToArray();
            hauntingPlayer = players.Length > 0 ? players[Random.Range(0, players.Length)] : null;
            StopChasing();
        }
        if (hauntingPlayer == null)
        {
            return;
        }
        stateTimer += AIIntervalTime;
        if (currentBehaviourStateIndex == 0 && stateTimer >= timeBeforeChase)
        {
            stateTimer = 0f;
            SwitchToBehaviourState(1);
            SetMovingTowardsTargetPlayer(hauntingPlayer);
        }
        else if (currentBehaviourStateIndex == 1 && stateTimer >= chaseDuration)
        {
            StopChasing();
        }
        base.DoAIInterval();
    }

    private void StopChasing()
    {
        stateTimer = 0f;
        movingTowardsTargetPlayer = false;
        targetPlayer = null;
        SwitchToBehaviourState(0);
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        if (currentBehaviourStateIndex == 1 && player != null && player == hauntingPlayer)
        {
            player.KillPlayer(Vector3.zero, true, CauseOfDeath.Unknown);
            StopChasing();
        }
    }
}

// The hydrogere: a slow slime creeping toward the nearest player, burning whoever it touches.
public class BlobAI : EnemyAI
{
    public override void DoAIInterval()
    {
        PlayerControllerB closest = GetClosestPlayer();
        if (closest != null)
        {
            SetMovingTowardsTargetPlayer(closest);
        }
        base.DoAIInterval();
    }

    /// <summary>
    /// Every touch burns for 35 with no cooldown, unlike the game's slime, which waits a short time
    /// between hits.
    /// </summary>
    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        if (player != null)
        {
            player.DamagePlayer(35, true, true, CauseOfDeath.Unknown);
        }
    }
}

// The eyeless dog: roams outside between nodes, runs at any noise it hears and kills on contact.
public class MouthDogAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Start()
    {
        base.Start();
    }

    public override void DoAIInterval()
    {
        if (currentBehaviourStateIndex == 0 && allAINodes.Length > 0 && Vector3.Distance(transform.position, destination) < 1f)
        {
            SetDestinationToPosition(allAINodes[Random.Range(0, allAINodes.Length)].transform.position);
        }
        base.DoAIInterval();
    }

    /// <summary>
    /// Every noise is taken as a reason to run at it: the loudness, repeat count and ID are ignored
    /// here, while the game's dog weighs loudness and distance before it reacts.
    /// </summary>
    public override void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
        SetDestinationToPosition(noisePosition);
        SwitchToBehaviourState(1);
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        if (player != null)
        {
            player.KillPlayer((player.transform.position - transform.position).normalized * 10f, true, CauseOfDeath.Mauling);
            SwitchToBehaviourState(0);
        }
    }
}

// The cave dweller: its baby form can be made to cry.
public class CaveDwellerAI : EnemyAI
{
    public bool babyCrying;

    [ServerRpc(RequireOwnership = false)]
    public void SetBabyCryingServerRpc(bool isCrying)
    {
        SetBabyCryingClientRpc(isCrying);
    }

    [ClientRpc]
    public void SetBabyCryingClientRpc(bool isCrying)
    {
        babyCrying = isCrying;
    }
}
