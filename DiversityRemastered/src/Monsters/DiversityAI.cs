/*
 * Gives enemies a base for sight, alerting, chasing and networked visibility toggles. Awake links
 * child collision scripts and audio sources to this enemy. Start fills the scan node, gathers AI
 * nodes by tag and starts a coroutine that keeps closestPlayer set to the nearest player who
 * passes a sight check. Update runs a timer that calls DoAiInterval and, when automaticAlert is
 * on, steps from sighting to alert to chase, dropping the chase when a visibility roll fails.
 * Sight combines a view cone, an obstacle ray and a random roll against a score built from lights,
 * time of day, fog and distance.
 */
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using Unity.Netcode;
using GameNetcodeStuff;
using DiversityRemastered.Misc;
using DiversityRemastered.ScriptableObjects;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.AI;
using UnityEngine.Rendering;
using Unity.Netcode.Samples;
using Unity.Netcode.Components;

namespace DiversityRemastered.Monsters;

/// <summary>
/// Subclasses extend it through the virtual hooks; an override of Awake, Start or Update that skips
/// the base call loses the collision wiring, the node list or the alert and chase logic.
/// </summary>
public class DiversityAI : NetworkBehaviour
{
    [Header("Enemy Properties")]
    public string enemyName;
    public string description;
    public DiversityEnemy diversityEnemy;
    public bool descOnScanNode = false;
    [HideInInspector]
    public int enemyId = 0;
    public bool autoSetupScanNode = true;
    [Space(3f)]
    public ScanNodeProperties scannableNode;
    [Space(3f)]
    public Animator enemyAnimator;
    public MeshRenderer[] meshRenderers;
    public SkinnedMeshRenderer[] skinnedMeshRenderers;
    /// <summary>
    /// Filled in Awake from child objects, and each script's mainScript is pointed back at this
    /// enemy.
    /// </summary>
    private AICollisionDetection[] collisionScripts;
    public Collider[] colliders;
    [Space(3f)]
    public AreaType area;

    /// <summary>
    /// Read only in Start: if it is false then, the sight coroutine never runs, closestPlayer stays
    /// null and automatic alerting never begins.
    /// </summary>
    public bool canSee = true;
    /// <summary>
    /// Checked on each coroutine tick; while false, closestPlayer keeps whatever value it last had
    /// instead of being cleared.
    /// </summary>
    [HideInInspector]
    public bool lookForPlayers = true;
    [Header("Enemy View")]
    public Transform viewPoint;
    public LayerMask targetMask;
    public LayerMask obstacleMask;
    public bool automaticFocusBehaviour = true;
    [HideInInspector]
    public bool isFocused = false;

    [Range(0f, 360f)]
    public float viewAngle = 70f;
    public float viewDistance = 30f;
    public bool globalAngle = false;
    [Range(0.1f, 1f)]
    public float viewUpdateInterval = 0.1f;

    public bool fogBypass = false;
    public bool nightVision = false;
    [Range(0f, 1f)]
    public float nightVisionIntensity = 1f;

    [Space(3f)]
    public bool automaticAlert = true;

    [HideInInspector]
    public bool isAlerted = false;
    /// <summary>
    /// Counted against currentTimeToBeAlerted, which grows only while closestPlayer is set and is
    /// reset only on reaching this value, so separate sightings add up.
    /// </summary>
    public float timeToBeAlerted;
    [HideInInspector]
    public float alertTime;
    /// <summary>
    /// Seconds spent alerted before SetTarget(closestPlayer) starts the chase; alertTime is
    /// likewise reset only when it reaches this value.
    /// </summary>
    public float alertTimeBeforeChasing;
    [HideInInspector]
    public float currentAlertTime;
    [HideInInspector]
    public float currentTimeToBeAlerted;

    [Header("AI")]
    public NavMeshAgent agent;
    /// <summary>
    /// When false, MoveToTarget and StopMovement return at once and ChangeAgentState leaves the
    /// agent alone, so Update sets chasingPlayer itself.
    /// </summary>
    public bool usesNavMesh;
    [HideInInspector]
    public NavMeshPath path;
    [HideInInspector]
    public GameObject[] nodes;

    [Space(3f)]
    public bool invincible = false;
    /// <summary>
    /// Lowered by OnHit and floored at 0; reaching 0 triggers OnDeath.
    /// </summary>
    public int health = 3;

    [HideInInspector]
    public bool isDead = false;
    
    [Range(0.1f, 120f)]
    public float AiInterval = 1f;
    [HideInInspector]
    public float currentAiInterval = 0f;
    private float timeSinceSpawned = 0f;

    [HideInInspector]
    public bool isCurrentlyOutside;
    [HideInInspector]
    public Vector3 currentTarget;
    [HideInInspector]
    public Vector3 targetPosition = Vector3.zero;
    [HideInInspector]
    public PlayerControllerB targetPlayer;
    [HideInInspector]
    public Transform targetObject;
    [HideInInspector]
    public PlayerControllerB closestPlayer = null;
    [HideInInspector]
    public bool chasingPlayer = false;
    [HideInInspector]
    public float chaseTime = 0f;
    [HideInInspector]
    private float currentChaseInterval = 0f;

    public virtual void Awake()
    {
        //Get all collision scripts in enemy. Broken limb basically
        collisionScripts = this.GetComponentsInChildren<AICollisionDetection>();
        foreach (AICollisionDetection script in collisionScripts)
        {
            script.mainScript = this;
        }
        //Get every audio source that the enemy already has and set them to spacial
        AudioMixerGroup group = SoundManager.Instance.diageticMixer.FindMatchingGroups("SFX")[0];
        AudioSource[] sources = this.GetComponentsInChildren<AudioSource>();
        // Only audio sources present at Awake are set up: fully 3D, no doppler, a spread of 70 and
        // routed to the SFX group.
        foreach (AudioSource source in sources)
        {
            source.spatialBlend = 1f;
            source.dopplerLevel = 0f;
            source.spread = 70f;
            source.reverbZoneMix = 1f;
            source.outputAudioMixerGroup = group;
        }

    }

    public virtual void Start()
    {
        //Setup scan node if bool enabled. This will set the header to the object's name and, if enabled, the subtext to the description
        if (autoSetupScanNode)
        {
            // The header uses the GameObject's name rather than enemyName, and scannableNode must
            // be assigned whenever autoSetupScanNode is on.
            scannableNode.headerText = this.name;
            if (descOnScanNode) scannableNode.subText = description;
            scannableNode.nodeType = 1;//Hostile node
            scannableNode.maxRange = 8;
            scannableNode.minRange = 1;
        }
        switch (area)
        {
            case AreaType.Outside:
                nodes = GameObject.FindGameObjectsWithTag("OutsideAINode");
                break;
            case AreaType.Inside:
                nodes = GameObject.FindGameObjectsWithTag("AINode");
                break;
            case AreaType.All:
                // All takes both outside and inside nodes; any other area value falls back to the
                // inside nodes.
                nodes = GameObject.FindGameObjectsWithTag("OutsideAINode").Union(GameObject.FindGameObjectsWithTag("AINode")).ToArray();
                break;
            default:
                nodes = GameObject.FindGameObjectsWithTag("AINode");
                break;
        }
        // The coroutine loops for as long as this behaviour runs, because Unity stops coroutines
        // when the object is disabled or destroyed.
        if (canSee) StartCoroutine(FindClosestPlayer(Mathf.Clamp(viewUpdateInterval, 0.1f, 1f)));
    }

    public virtual void Update()
    {
        //AlertBehaviour here
        currentAiInterval += Time.deltaTime;
        timeSinceSpawned += Time.deltaTime;

        if (currentAiInterval >= AiInterval)
        {
            currentAiInterval = 0f;
            DoAiInterval();
        }

        //If enemy has found a player and isnt alerted/chasing yet
        if (closestPlayer != null && automaticAlert)
        {
            // First stage: while a player stays in sight, the time counts up to timeToBeAlerted.
            // For example, with 2 and 3 seconds the enemy becomes alerted after 2 seconds of
            // sighting and chases 3 seconds later.
            if (!isAlerted && !chasingPlayer)
            {
                currentTimeToBeAlerted += Time.deltaTime;
                if (currentTimeToBeAlerted >= timeToBeAlerted)
                {
                    currentTimeToBeAlerted = 0f;
                    isAlerted = true;
                    // The Vector3 overload stores a snapshot, so the enemy heads to where the
                    // player stood, not to the player.
                    if (usesNavMesh) SetTarget(closestPlayer.transform.position);
                }
            }
            else if (isAlerted && !chasingPlayer)
            {
                alertTime += Time.deltaTime;
                if (alertTime >= alertTimeBeforeChasing)
                {
                    alertTime = 0f;
                    isAlerted = false;
                    // Uses whoever is closest now, which can be a different player from the one
                    // that raised the alert; with a NavMesh, MoveToTarget is what sets
                    // chasingPlayer.
                    SetTarget(closestPlayer);
                    if (!usesNavMesh) chasingPlayer = true;
                }
            }
        }
        //Actively chasing player. this checks if player is visible and go back to default behaviour(no chasing)
        if (chasingPlayer && automaticAlert)
        {
            if (automaticFocusBehaviour) isFocused = true;
            currentChaseInterval += Time.deltaTime;
            if (currentChaseInterval >= 8f)
            {
                currentChaseInterval = 0f;
                // One random roll decides this check, so a player in plain sight can still fail it
                // and end the chase.
                if (!IsPlayerVisible(targetPlayer))
                {
                    chasingPlayer = false;
                    if (usesNavMesh) StopMovement();
                }
            }
        }
    }

    public virtual void OnHit(PlayerControllerB player, int damage, AICollisionDetection source)
    {
        Diversity.mls.LogDebug($"{enemyName} was hit by {player}! Source: {source.sourceName} | Recieve damage: {source.recieveDamage}");
        if (source.recieveDamage)
        {
            // For example, health 3 and damage 5 give 0, which leads to OnDeath; an invincible
            // enemy keeps its health, so it never dies this way, and isDead stops a second death.
            if (!invincible && health > 0 && !isDead) health = Mathf.Max(0, health - damage);

            if (health == 0 && !isDead) OnDeath();
        }
    }

    public virtual void OnSpawn()
    {
        Diversity.mls.LogDebug($"{enemyName} spawned!");
    }
    public virtual void OnPlayerCollide(PlayerControllerB player, AICollisionDetection source)
    {
        Diversity.mls.LogDebug($"{enemyName} collided with {player.playerUsername}! Source: {source.sourceName}");
    }
    public virtual void OnDeath()
    {
        // When invincible, the death is only logged and isDead stays false.
        if (!invincible) isDead = true;
        Diversity.mls.LogDebug($"{enemyName} is dead!");
    }

    public virtual void DoAiInterval()
    {
        Diversity.mls.LogDebug($"{enemyName} is doing AI interval!");
    }

    #region Networked

    /// <summary>
    /// Server RPCs in Netcode for GameObjects require the caller to own the object by default; the
    /// server then relays to every client, the host included.
    /// </summary>
    [ServerRpc]
    public void ChangeCollidersStateServerRpc(bool state)
    {
        ChangeCollidersStateClientRpc(state);
    }

    [ClientRpc]
    public void ChangeCollidersStateClientRpc(bool state)
    {
        ChangeCollidersState(state);
    }

    public void ChangeCollidersState(bool state)
    {
        foreach (var collider in colliders)
        {
            collider.enabled = state;
        }
        Diversity.mls.LogDebug($"Setting '{enemyName}' colliders to: {state}.");
    }

    [ServerRpc]
    public void SyncTransformServerRpc(Vector3 position, Quaternion rotation)
    {
        // When a network transform component is present, that component carries the pose, so the
        // server sends no manual sync.
        if (GetComponent<ClientNetworkTransform>() != null || GetComponent<NetworkTransform>() != null) return;
        SyncTransformClientRpc(position, rotation);
    }

    [ClientRpc]
    public void SyncTransformClientRpc(Vector3 position, Quaternion rotation)
    {
        SyncTransform(position, rotation);
    }

    public void SyncTransform(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }

    /// <summary>
    /// Local only, with no RPC, so each peer must call it itself.
    /// </summary>
    public void ChangeAgentState(bool state)
    {
        if (usesNavMesh) agent.enabled = state;
        Diversity.mls.LogDebug($"Setting '{enemyName}' agent to: {state}.");
    }

    [ServerRpc]
    public void ChangeMeshesStateServerRpc(bool state)
    {
        ChangeMeshesStateClientRpc(state);
    }

    [ClientRpc]
    public void ChangeMeshesStateClientRpc(bool state)
    {
        ChangeMeshesState(state);
    }

    public void ChangeMeshesState(bool state)
    {
        foreach (var meshRend in meshRenderers)
        {
            meshRend.enabled = state;
        }
        foreach (var meshRend in skinnedMeshRenderers)
        {
            meshRend.enabled = state;
        }
        Diversity.mls.LogDebug($"Setting '{enemyName}' meshes to: {state}.");
    }

    #endregion
    //Movement related stuff

    public void SetTarget(PlayerControllerB player, bool moveToTarget = true)
    {
        // Each overload clears the other kinds of target, so MoveToTarget's order of player, then
        // object, then position picks the one just set.
        targetPlayer = player;
        targetObject = null;
        if (moveToTarget)
        {
            MoveToTarget();
        }
    }
    public void SetTarget(Transform objectTransform, bool moveToTarget = true)
    {
        targetPlayer = null;
        targetObject = objectTransform;
        if (moveToTarget)
        {
            MoveToTarget();
        }
    }
    public void SetTarget(Vector3 position, bool moveToTarget = true)
    {
        targetPlayer = null;
        targetObject = null;
        targetPosition = position;
        if (moveToTarget)
        {
            MoveToTarget();
        }
    }

    /// <summary>
    /// Records currentTarget and clears isStopped; no destination is handed to the agent in this
    /// method.
    /// </summary>
    public void MoveToTarget()
    {
        if (!usesNavMesh) return;
        if (targetPlayer != null)
        {
            currentTarget = targetPlayer.transform.position;
            // Only a player target marks a chase; an object or position target clears the flag.
            chasingPlayer = true;
        }
        else if (targetObject != null)
        {
            currentTarget = targetObject.position;
            chasingPlayer = false;
        }
        else
        {
            currentTarget = targetPosition;
            chasingPlayer = false;
        }
        agent.isStopped = false;
        Diversity.mls.LogDebug($"{enemyName} started to move toward '{currentTarget}'.");
    }

    public void StopMovement()
    {
        if (!usesNavMesh) return;
        agent.isStopped = true;
        Diversity.mls.LogDebug($"{enemyName} stopped moving.");
    }

    public Vector3 FindRandomPosition(float range)
    {
        // Uses straight-line distance. Callers need at least one node in range, because an empty
        // result makes the index below go out of bounds.
        var nodesInRange = nodes.Where(x => Vector3.Distance(this.transform.position, x.transform.position) <= range).ToArray();
        return nodesInRange[UnityEngine.Random.Range(0, nodesInRange.Length)].transform.position;
    }

    /// <summary>
    /// A method to calculate the visibility of a player given a few factors.
    /// </summary>
    /// <param name="player">The target player object.</param>
    /// <param name="isFocused">Should the minimum be lifted?</param>
    private float GetPlayerVisibility(PlayerControllerB player, bool isFocused = false)
    {
        var dist = Vector3.Distance(viewPoint.position, player.transform.position);
        float mult = 0f;//light multiplier(1 = max vis, 0 = no vis at all)
        float initialFogMult = 0f;
        #region Light Calculation
        // The light calculation runs unless nightVision is on and nightVisionIntensity is exactly
        // 1.
        if (nightVisionIntensity < 1 || !nightVision)
        {
            float rootm = 0;
            float bodym = 0;
            float headm = 0;
            // Each of three points, feet, body and head, counts only if the enemy's view of it is
            // unblocked and a light also reaches it unblocked.
            var rootvis = !Physics.Linecast(viewPoint.position, player.transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault);
            var bodyvis = !Physics.Linecast(viewPoint.position, player.thisPlayerBody.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault);
            var headvis = !Physics.Linecast(viewPoint.position, player.playerGlobalHead.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault);
            //We will multiply the lights together
            foreach (var light in DiversityAIManager.Instance.lights)
            {
                if (light.enabled)
                {
                    var distToLight = Vector3.Distance(player.transform.position, light.transform.position);
                    if (!Physics.Linecast(light.transform.position, player.transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault) && rootvis)
                    {
                        if (distToLight <= light.range)
                        {
                            // The intensity cancels, so each light adds 1/d²: 0.25 at 2 units, 1
                            // at 1 unit and 4 at 0.5 units before the clamp below.
                            rootm += (light.intensity / (distToLight * distToLight)) / light.intensity;
                        }
                    }
                    if (!Physics.Linecast(light.transform.position, player.thisPlayerBody.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault) && bodyvis)
                    {
                        if (distToLight <= light.range)
                        {
                            bodym += (light.intensity / (distToLight * distToLight)) / light.intensity;
                        }
                    }
                    if (!Physics.Linecast(light.transform.position, player.playerGlobalHead.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault) && headvis)
                    {
                        if (distToLight <= light.range)
                        {
                            headm += (light.intensity / (distToLight * distToLight)) / light.intensity;
                        }
                    }
                }
            }
            // Averages the three points; with root 0.25, body 0.25 and head 0 the result is about
            // 0.167.
            mult = Mathf.Clamp01((rootm + bodym + headm) / 3f);

            if (isCurrentlyOutside)
            {
                // The normalized time is clamped to 0.6–1 before remapping, so any earlier time
                // counts the same as 0.6; the inverse of the result is added to mult.
                float envLightMult = ExtensionMethods.Remap(Mathf.Clamp(TimeOfDay.Instance.normalizedTimeOfDay, 0.6f, 1f), 0.6f, 1f, 0f, 1f);
                mult = Mathf.Clamp01(mult + (1f - envLightMult));
            }
        }
        else
        {
            // mult is still 0 here, so the result equals nightVisionIntensity.
            mult = Mathf.Lerp(mult, 1f, nightVisionIntensity);
        }

        #endregion

        #region Fog Calculation
        if (!fogBypass)
        {
            // Fog is either 0 or 0.8; several valves do not add up, and foggy weather outdoors
            // wins over the valves.
            if (TimeOfDay.Instance.currentLevelWeather == LevelWeatherType.Foggy && isCurrentlyOutside)
            {
                initialFogMult = 0.8f;
            }
            else
            {
                var valves = DiversityAIManager.Instance.valves.Where(x => x.valveHasBurst && !x.valveHasBeenRepaired && Vector3.Distance(x.transform.position, viewPoint.position) < 30f).ToArray();
                foreach (var valve in valves)
                {
                    //valveVector (start) ---- viewPointVector (currentPos) ---- playerVector
                    var valveToViewPoint = valve.transform.position - viewPoint.position;
                    var viewPointToPlayer = player.transform.position - viewPoint.position;

                    // Measures the valve's distance to the infinite line from viewPoint toward the
                    // player. With viewPoint at the origin, the player at (10,0,0) and a valve at
                    // (4,3,0), the projected point is (4,0,0) and the distance is 3.
                    var projectedPoint = Vector3.Project(valveToViewPoint, viewPointToPlayer);
                    var projectedNormal = viewPoint.position + projectedPoint;
                    float distanceToLine = Vector3.Distance(valve.transform.position, projectedNormal);
                    if (distanceToLine <= valve.currentFogSize)
                    {
                        initialFogMult = 0.8f;//If our player is within the fog line, reduce visibility
                    }
                }
            }
        }
        else
        {
            initialFogMult = 0f;
        }

        #endregion

        // Lerp clamps its t to 0–1, so the result falls with distance over viewDistance. With
        // mult 1, no fog and the player 15 of 30 units away this gives 0.5, and focus adds 0.5 to
        // make 1. Fog 0.8 scales mult by 1 - 0.64 = 0.36.
        var lerp = isFocused ? Mathf.Clamp01(Mathf.Lerp(mult * (1f - initialFogMult * 0.8f), 0f, dist / viewDistance) + (0.5f)) : Mathf.Lerp(mult * (1f - initialFogMult * 0.8f), 0f, dist / viewDistance);
        return lerp;//Return lerp to return a decimal instead of a straight up number(less reliable). '0.8f' is here to take some of the visibility away
    }

    public bool IsPlayerVisible(PlayerControllerB player)
    {
        // Only colliders named "PlayerPhysicsBox" whose parent holds a PlayerControllerB are
        // considered, and only the one belonging to the given player; a null player never matches.
        Collider[] rangeChecks = Physics.OverlapSphere(viewPoint.position, viewDistance, targetMask);
        for (int i = 0; i < rangeChecks.Length; i++)
        {
            Transform target = rangeChecks[i].transform;
            if (target.gameObject.name == "PlayerPhysicsBox")
            {
                if (target.parent.TryGetComponent(out PlayerControllerB p))
                {
                    if (player == p)
                    {
                        // The direction and angle are measured from transform.position and
                        // forward, but the obstacle ray starts at viewPoint.
                        Vector3 directionToTarget = (target.position - transform.position).normalized;
                        if (Vector3.Angle(transform.forward, directionToTarget) < viewAngle / 2)
                        {
                            float distanceToTarget = Vector3.Distance(viewPoint.position, target.position);
                            if (!Physics.Raycast(viewPoint.position, directionToTarget, distanceToTarget, obstacleMask))
                            {
                                // The first passing roll returns true; a higher score makes
                                // passing more likely.
                                if (UnityEngine.Random.value <= GetPlayerVisibility(player, isFocused))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    public PlayerControllerB[] FindVisiblePlayers()
    {
        Collider[] rangeChecks = Physics.OverlapSphere(viewPoint.position, viewDistance, targetMask);
        List<PlayerControllerB> players = new List<PlayerControllerB>();
        for (int i = 0; i < rangeChecks.Length; i++)
        {
            Transform target = rangeChecks[i].transform;
            if (target.gameObject.name == "PlayerPhysicsBox")
            {
                if (target.parent.TryGetComponent(out PlayerControllerB p))
                {
                    Vector3 directionToTarget = (target.position - transform.position).normalized;
                    if (Vector3.Angle(transform.forward, directionToTarget) < viewAngle / 2)
                    {
                        float distanceToTarget = Vector3.Distance(viewPoint.position, target.position);
                        if (!Physics.Raycast(viewPoint.position, directionToTarget, distanceToTarget, obstacleMask))
                        {
                            // Scored without focus, so a chasing enemy finds players no more
                            // easily here than otherwise.
                            if (UnityEngine.Random.value <= GetPlayerVisibility(p))
                            {
                                players.Add(p);
                            }
                        }
                    }
                }
            }
        }
        return players.ToArray();
    }

    private IEnumerator FindClosestPlayer(float delay)
    {
        while (true)
        {
            // While chasing, the wait becomes the delay plus 6 seconds, capped at 10; a delay of
            // 0.1 gives 6.1 seconds.
            yield return new WaitForSeconds(chasingPlayer ? Mathf.Clamp(delay + 6f, 0f, 10f) : delay);
            if (lookForPlayers)
            {
                // Starting at viewDistance means only players strictly nearer than the view
                // distance can become closest.
                float closestDistance = viewDistance;
                PlayerControllerB closest = null;

                bool playerInRange = false;
                // A cheap distance pre-check that skips the physics casts and rolls when no player
                // is within view distance.
                foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
                {
                    float distance = Vector3.Distance(viewPoint.position, player.transform.position);
                    if (distance <= viewDistance)
                    {
                        playerInRange = true;
                        break;
                    }
                }

                if (playerInRange)
                {
                    foreach (PlayerControllerB player in FindVisiblePlayers())
                    {
                        float distance = Vector3.Distance(viewPoint.position, player.transform.position);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closest = player;
                        }
                    }
                    // Null when no player passes the roll, which pauses the alert counter in
                    // Update without resetting it.
                    closestPlayer = closest;
                }
                else closestPlayer = null;
            }
        }
    }
}
