// Stand-in for the host game: the round on a moon (plain level generation, hourly enemy spawns, power, noises)
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    public StartOfRound playersManager;
    public SelectableLevel currentLevel;
    public int currentHour;
    public int hourTimeBetweenEnemySpawnBatches = 2;
    public bool hasInitializedLevelRandomSeed;
    public System.Random LevelRandom;
    public System.Random EnemySpawnRandom;
    public bool dungeonFinishedGeneratingForAllPlayers;

    public GameObject levelRoot;
    public GameObject[] insideAINodes = new GameObject[0];
    public GameObject[] outsideAINodes = new GameObject[0];
    public EnemyVent[] allEnemyVents = new EnemyVent[0];
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    public List<Light> allPoweredLights = new List<Light>();
    public List<Animator> allPoweredLightsAnimators = new List<Animator>();

    public PowerSwitchEvent onPowerSwitch = new PowerSwitchEvent();
    public bool powerOffPermanently;

    // The facility lies under the moon's surface.
    public static readonly Vector3 FacilityOrigin = new Vector3(0f, -200f, 0f);

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (!dungeonFinishedGeneratingForAllPlayers)
        {
            return;
        }
        // A light shows what its animator's "on" state says, as the fixture's animation does.
        for (int i = 0; i < allPoweredLights.Count; i++)
        {
            if (allPoweredLights[i] != null && allPoweredLightsAnimators[i] != null)
            {
                allPoweredLights[i].enabled = allPoweredLightsAnimators[i].GetBool("on");
            }
        }
        if (IsServer && TimeOfDay.Instance.hour >= currentHour)
        {
            AdvanceHourAndSpawnNewBatchOfEnemies();
        }
    }

    public void InitializeRandomNumberGenerators()
    {
        LevelRandom = new System.Random(playersManager.randomMapSeed);
        EnemySpawnRandom = new System.Random(playersManager.randomMapSeed + 40);
        hasInitializedLevelRandomSeed = true;
    }

    public void LoadNewLevel(int randomSeed, SelectableLevel newLevel)
    {
        currentLevel = newLevel;
        currentHour = 0;
        powerOffPermanently = false;
        InitializeRandomNumberGenerators();
        // This stub builds the floor as plain rooms in a row and finishes the level within this
        // one call, while the game generates its interior with DunGen and finishes the level only
        // after every player has generated it.
        GenerateNewFloor();
        FinishGeneratingLevel();
    }

    // Rooms in a row under the surface, steel doors between them, a vent in each room but the first,
    // one breaker box, one steam valve and the outside AI nodes.
    public void GenerateNewFloor()
    {
        levelRoot = new GameObject("Level");
        levelRoot.SetActive(false);
        int rooms = 4 + LevelRandom.Next(0, 4);
        int valveRoom = LevelRandom.Next(1, rooms);
        for (int i = 0; i < rooms; i++)
        {
            Transform room = GameWorld.Make("Room (" + i + ")", levelRoot.transform, FacilityOrigin + new Vector3(i * 20f, 0f, 0f)).transform;
            GameWorld.Make("AINode", room, new Vector3(0f, 0f, 4f), "AINode");
            Animator fixture = GameWorld.Make("LightFixture", room, new Vector3(0f, 4f, 0f)).AddComponent<Animator>();
            fixture.SetBool("on", true);
            Light light = GameWorld.Make("Light", fixture.transform, Vector3.zero).AddComponent<Light>();
            light.range = 12f;
            light.intensity = 100f;
            if (i > 0)
            {
                MakeVent(room);
            }
            if (i < rooms - 1)
            {
                MakeSteelDoor(room);
            }
            if (i == valveRoom)
            {
                SteamValveHazard valve = GameWorld.Make("SteamValve", room, new Vector3(0f, 1f, -8f)).AddComponent<SteamValveHazard>();
                valve.valveBurstTime = LevelRandom.Next(30, 300);
            }
        }
        BreakerBox breakerBox = GameWorld.Make("BreakerBox", levelRoot.transform.GetChild(0), new Vector3(-8f, 1.5f, 0f)).AddComponent<BreakerBox>();
        breakerBox.gameObject.AddComponent<NetworkObject>();
        breakerBox.roundManager = this;

        for (int i = 0; i < 6; i++)
        {
            float angle = i * Mathf.PI / 3f;
            GameWorld.Make("OutsideAINode", levelRoot.transform, new Vector3(Mathf.Cos(angle) * 30f, 0f, 40f + Mathf.Sin(angle) * 30f), "OutsideAINode");
        }
        levelRoot.SetActive(true);
    }

    private void MakeVent(Transform room)
    {
        GameObject vent = GameWorld.Make("VentEntrance", room, new Vector3(0f, 0.5f, 9f));
        vent.AddComponent<NetworkObject>();
        vent.AddComponent<EnemyVent>();
        GameWorld.Make("VentCover", GameWorld.Make("Hinge", vent.transform, Vector3.zero).transform, Vector3.zero);
        GameWorld.Make("ventTunnel", vent.transform, new Vector3(0f, 0f, 1f));
        GameWorld.Make("VentCoverRim", vent.transform, Vector3.zero);
    }

    // A door the enemies can bash: door mesh with its animator, the interactable cube and the frame.
    private void MakeSteelDoor(Transform room)
    {
        GameObject doorway = GameWorld.Make("Doorway", room, new Vector3(10f, 0f, 0f));
        doorway.AddComponent<NetworkObject>();
        doorway.AddComponent<DunGen.Door>();
        Transform steelDoor = GameWorld.Make("SteelDoor", doorway.transform, Vector3.zero).transform;
        GameWorld.Make("DoorFrame", steelDoor, Vector3.zero);
        GameObject mesh = GameWorld.Make("DoorMesh", steelDoor, Vector3.zero);
        mesh.AddComponent<Animator>();
        GameObject cube = GameWorld.Make("Cube", mesh.transform, new Vector3(0f, 1.5f, 0f), "InteractTrigger", "Colliders");
        cube.AddComponent<BoxCollider>().size = new Vector3(0.3f, 3f, 2f);
        BoxCollider reach = cube.AddComponent<BoxCollider>();
        reach.isTrigger = true;
        reach.size = new Vector3(1.5f, 3f, 2f);
        cube.AddComponent<DoorLock>();
        cube.AddComponent<InteractTrigger>();
        cube.AddComponent<NavMeshObstacle>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishGeneratingLevel()
    {
        insideAINodes = GameObject.FindGameObjectsWithTag("AINode");
        outsideAINodes = GameObject.FindGameObjectsWithTag("OutsideAINode");
        allEnemyVents = levelRoot.GetComponentsInChildren<EnemyVent>();
        allPoweredLights = levelRoot.GetComponentsInChildren<Light>().ToList();
        allPoweredLightsAnimators = allPoweredLights.Select(x => x.transform.parent.GetComponent<Animator>()).ToList();
        if (IsServer)
        {
            foreach (NetworkObject networkObject in levelRoot.GetComponentsInChildren<NetworkObject>())
            {
                networkObject.Spawn(true);
            }
        }
        dungeonFinishedGeneratingForAllPlayers = true;
        Debug.Log("Level generated: " + insideAINodes.Length + " inside nodes, " + allEnemyVents.Length + " vents, " + allPoweredLights.Count + " lights");
    }

    // End of the day: the enemies and the level go.
    public void UnloadLevel()
    {
        foreach (EnemyAI enemy in SpawnedEnemies)
        {
            if (enemy != null)
            {
                Destroy(enemy.gameObject);
            }
        }
        SpawnedEnemies.Clear();
        if (levelRoot != null)
        {
            Destroy(levelRoot);
        }
        levelRoot = null;
        insideAINodes = new GameObject[0];
        outsideAINodes = new GameObject[0];
        allEnemyVents = new EnemyVent[0];
        allPoweredLights.Clear();
        allPoweredLightsAnimators.Clear();
        dungeonFinishedGeneratingForAllPlayers = false;
        hasInitializedLevelRandomSeed = false;
    }

    // Each batch sends one inside enemy, picked by rarity, to a free vent, and one outside enemy to an outside node.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AdvanceHourAndSpawnNewBatchOfEnemies()
    {
        // A batch in this stub sends at most one inside enemy and one outside enemy, while the
        // game sizes its batches from the level's spawn chance over the day and caps them by power
        // level.
        currentHour += hourTimeBetweenEnemySpawnBatches;
        EnemyVent[] freeVents = allEnemyVents.Where(x => x != null && x.enabled && !x.occupied).ToArray();
        EnemyType inside = PickEnemy(currentLevel.Enemies);
        if (freeVents.Length > 0 && inside != null)
        {
            EnemyVent vent = freeVents[EnemySpawnRandom.Next(freeVents.Length)];
            vent.enemyType = inside;
            vent.occupied = true;
            vent.spawnTime = TimeOfDay.Instance.currentDayTime + EnemySpawnRandom.Next(10, 40);
        }
        EnemyType outside = PickEnemy(currentLevel.OutsideEnemies);
        if (outsideAINodes.Length > 0 && outside != null)
        {
            SpawnEnemyGameObject(outsideAINodes[EnemySpawnRandom.Next(outsideAINodes.Length)].transform.position, outside);
        }
    }

    private EnemyType PickEnemy(List<SpawnableEnemyWithRarity> enemies)
    {
        int total = enemies.Sum(x => x.rarity);
        if (total <= 0)
        {
            return null;
        }
        int roll = EnemySpawnRandom.Next(total);
        foreach (SpawnableEnemyWithRarity enemy in enemies)
        {
            roll -= enemy.rarity;
            if (roll < 0)
            {
                return enemy.enemyType;
            }
        }
        return null;
    }

    public void SpawnEnemyFromVent(EnemyVent vent)
    {
        SpawnEnemyGameObject(vent.transform.position, vent.enemyType);
        vent.enemyType = null;
        vent.occupied = false;
        vent.ventIsOpen = true;
    }

    public GameObject SpawnEnemyGameObject(Vector3 position, EnemyType enemyType)
    {
        GameObject enemy = Instantiate(enemyType.enemyPrefab, position, Quaternion.identity);
        enemy.GetComponent<NetworkObject>().Spawn(true);
        SpawnedEnemies.Add(enemy.GetComponent<EnemyAI>());
        return enemy;
    }

    // Every enemy within range hears it; the closed ship halves the range.
    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10f, float noiseLoudness = 0.5f, int timesPlayedInSameSpot = 0, bool noiseIsInsideClosedShip = false, int noiseID = 0)
    {
        if (noiseIsInsideClosedShip)
        {
            noiseRange /= 2f;
        }
        // Only the enemies listed in SpawnedEnemies hear noises in this stub, judged by straight
        // distance, while the game finds its listeners with a physics overlap sphere around the
        // noise.
        foreach (EnemyAI enemy in SpawnedEnemies.ToArray())
        {
            if (enemy != null && !enemy.isEnemyDead && Vector3.Distance(enemy.transform.position, noisePosition) <= noiseRange)
            {
                enemy.DetectNoise(noisePosition, noiseLoudness, timesPlayedInSameSpot, noiseID);
            }
        }
    }

    public Vector3 GetNavMeshPosition(Vector3 pos, NavMeshHit navMeshHit = default(NavMeshHit), float sampleRadius = 5f, int areaMask = NavMesh.AllAreas)
    {
        if (NavMesh.SamplePosition(pos, out navMeshHit, sampleRadius, areaMask))
        {
            return navMeshHit.position;
        }
        return pos;
    }

    public Vector3 GetRandomPositionInRadius(Vector3 pos, float minRadius, float maxRadius)
    {
        float angle = Random.Range(0f, 2f * Mathf.PI);
        float distance = Random.Range(minRadius, maxRadius);
        return pos + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;
    }

    public void FlickerLights()
    {
        StartCoroutine(FlickerPoweredLights());
    }

    private IEnumerator FlickerPoweredLights()
    {
        List<Animator> lit = allPoweredLightsAnimators.Where(x => x != null && x.GetBool("on")).ToList();
        foreach (Animator animator in lit)
        {
            animator.SetBool("on", false);
        }
        yield return new WaitForSeconds(0.3f);
        foreach (Animator animator in lit)
        {
            if (animator != null && !powerOffPermanently)
            {
                animator.SetBool("on", true);
            }
        }
    }

    public void SwitchPower(bool on)
    {
        // The switch acts at once on the local machine only in this stub, while in the game the
        // server sends it to the clients by RPC.
        if (on && powerOffPermanently)
        {
            return;
        }
        TurnOnAllLights(on);
        onPowerSwitch.Invoke(on);
    }

    public void TurnOnAllLights(bool on)
    {
        foreach (Animator animator in allPoweredLightsAnimators)
        {
            if (animator != null)
            {
                animator.SetBool("on", on);
            }
        }
    }

    public void TurnBreakerSwitchesOff()
    {
        BreakerBox breakerBox = FindObjectOfType<BreakerBox>();
        if (breakerBox != null)
        {
            breakerBox.leversSwitchedOff = breakerBox.switchCount;
            breakerBox.isPowerOn = false;
        }
        SwitchPower(false);
    }
}

[System.Serializable]
public class PowerSwitchEvent : UnityEvent<bool>
{
}
