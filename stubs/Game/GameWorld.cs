// Stand-in for the host game's scenes: builds its network objects with the game's own prefabs, then the ship scene
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

public static class GameWorld
{
    // The game's enemy types by enemy name, made with their prefabs by BuildNetwork.
    public static Dictionary<string, EnemyType> EnemyTypes = new Dictionary<string, EnemyType>();

    // The network manager with the game's prefabs registered, and the game's network manager, whose
    // Start (the game's network start) runs on the next frame.
    public static void BuildNetwork()
    {
        NetworkManager networkManager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        Object.DontDestroyOnLoad(networkManager.gameObject);
        EnemyTypes.Clear();
        AddEnemy<FlowermanAI>(networkManager, "Flowerman", false, 6f);
        AddEnemy<CrawlerAI>(networkManager, "Crawler", false, 5f);
        AddEnemy<SandSpiderAI>(networkManager, "SandSpider", false, 4.25f);
        AddEnemy<CentipedeAI>(networkManager, "Centipede", false, 3f);
        AddEnemy<DressGirlAI>(networkManager, "DressGirl", false, 5f);
        GameObject blob = AddEnemy<BlobAI>(networkManager, "Blob", false, 0.6f);
        Transform armature = Make("Armature", blob.transform, Vector3.zero).transform;
        for (int i = 0; i < 4; i++)
        {
            BoxCollider bone = Make("Bone." + i, armature, new Vector3(i - 1.5f, 0.5f, 0f)).AddComponent<BoxCollider>();
            bone.isTrigger = true;
            bone.size = new Vector3(1f, 1f, 1f);
        }
        AddEnemy<MouthDogAI>(networkManager, "MouthDog", true, 8f);
        networkManager.AddNetworkPrefab(TeleporterPrefab());
        networkManager.AddNetworkPrefab(RadarBoosterPrefab());

        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
    }

    private static GameObject AddEnemy<T>(NetworkManager networkManager, string name, bool outside, float speed) where T : EnemyAI
    {
        GameObject prefab = Inactive(name);
        prefab.layer = LayerMask.NameToLayer("Enemies");
        prefab.AddComponent<NetworkObject>();
        NavMeshAgent agent = prefab.AddComponent<NavMeshAgent>();
        agent.speed = speed;
        T ai = prefab.AddComponent<T>();
        GameObject touch = Make("Touch", prefab.transform, new Vector3(0f, 1f, 0f), null, "Enemies");
        BoxCollider trigger = touch.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(1f, 2f, 1f);
        touch.AddComponent<EnemyAICollisionDetect>().mainScript = ai;
        ai.agent = agent;
        ai.creatureAnimator = prefab.AddComponent<Animator>();
        ai.eye = Make("Eye", prefab.transform, new Vector3(0f, 1.6f, 0.2f)).transform;
        Make("Body", prefab.transform, new Vector3(0f, 1f, 0f), null, "Enemies").AddComponent<BoxCollider>().size = new Vector3(0.8f, 1.8f, 0.8f);
        EnemyType type = new EnemyType { name = name, enemyName = name, enemyPrefab = prefab, isOutsideEnemy = outside };
        ai.enemyType = type;
        EnemyTypes[name] = type;
        networkManager.AddNetworkPrefab(AsAsset(prefab));
        return prefab;
    }

    private static GameObject TeleporterPrefab()
    {
        GameObject prefab = Inactive("Teleporter");
        prefab.AddComponent<NetworkObject>();
        ShipTeleporter teleporter = prefab.AddComponent<ShipTeleporter>();
        prefab.AddComponent<AutoParentToShip>().positionOffset = new Vector3(3f, 0f, -4f);
        PlaceableShipObject placeable = prefab.AddComponent<PlaceableShipObject>();
        placeable.mainMesh = Make("Mesh", prefab.transform, Vector3.zero);
        placeable.mainMesh.AddComponent<MeshRenderer>();
        InteractTrigger button = Make("Button", prefab.transform, new Vector3(0f, 1.2f, 0.8f), "InteractTrigger").AddComponent<InteractTrigger>();
        button.onInteract.AddPersistentListener(teleporter, "PressTeleportButtonOnLocalClient");
        return AsAsset(prefab);
    }

    private static GameObject RadarBoosterPrefab()
    {
        GameObject prefab = Inactive("RadarBooster");
        prefab.tag = "PhysicsProp";
        prefab.AddComponent<NetworkObject>();
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        prefab.AddComponent<RadarBoosterItem>();
        return AsAsset(prefab);
    }

    // The ship scene: its objects are made inactive, filled in, then woken in order as a scene load
    // does; network objects in it are spawned once the host listens.
    public static void BuildShip(int connectedPlayers = 2)
    {
        var roots = new List<GameObject>();

        SoundManager sound = Root(roots, "SoundManager").AddComponent<SoundManager>();
        sound.diageticMixer = new AudioMixer("Diagetic", "Master", "SFX");
        sound.ambienceAudio = Make("AmbienceAudio", sound.transform, Vector3.zero).AddComponent<AudioSource>();
        sound.ambienceAudioNonDiagetic = Make("AmbienceAudioNonDiagetic", sound.transform, Vector3.zero).AddComponent<AudioSource>();

        GameObject ship = Root(roots, "HangarShip");
        ship.transform.position = new Vector3(0f, 0f, -30f);
        Transform spawn = Make("PlayerSpawn", ship.transform, new Vector3(0f, 0.5f, 0f)).transform;
        var players = new PlayerControllerB[4];
        for (int i = 0; i < players.Length; i++)
        {
            players[i] = MakePlayer(roots, i, i < connectedPlayers, spawn.position + new Vector3(i * 1.5f, 0f, 0f));
        }

        HUDManager hud = Root(roots, "HUDManager").AddComponent<HUDManager>();
        hud.gameObject.AddComponent<NetworkObject>();
        hud.HUDContainer = Make("HUDContainer", hud.transform, Vector3.zero);
        GameObject tips = Make("Tips", hud.HUDContainer.transform, Vector3.zero);
        hud.tipsPanelAnimator = tips.AddComponent<Animator>();
        hud.tipsPanelHeader = Make("Header", tips.transform, Vector3.zero).AddComponent<TextMeshProUGUI>();
        hud.tipsPanelBody = Make("Body", tips.transform, Vector3.zero).AddComponent<TextMeshProUGUI>();
        hud.playerScreenShakeAnimator = players[0].transform.Find("CameraContainer").GetComponent<Animator>();

        TimeOfDay time = Root(roots, "TimeOfDay").AddComponent<TimeOfDay>();
        time.gameObject.AddComponent<NetworkObject>();
        time.effects = new[] { Make("RainyEffect", time.transform, Vector3.zero), Make("FoggyEffect", time.transform, Vector3.zero) };
        foreach (GameObject effect in time.effects)
        {
            effect.SetActive(false);
        }

        SelectableLevel[] levels = { Level("Calder", "D", LevelWeatherType.None, 30, 10, 40, 20, 5, 10), Level("Vesper", "B+", LevelWeatherType.Rainy, 25, 25, 20, 25, 10, 15), Level("Halcyon", "A-", LevelWeatherType.Foggy, 30, 30, 15, 10, 20, 25) };
        SelectableLevel testLevel = Level("Test", "S", LevelWeatherType.None, 100, 100, 100, 100, 100, 100);

        StartOfRound startOfRound = Root(roots, "StartOfRound").AddComponent<StartOfRound>();
        startOfRound.gameObject.AddComponent<NetworkObject>();
        startOfRound.allPlayerScripts = players;
        startOfRound.localPlayerController = players[0];
        startOfRound.elevatorTransform = ship.transform;
        startOfRound.playerSpawnPosition = spawn;
        startOfRound.shipAnimator = ship.AddComponent<Animator>();
        startOfRound.speakerAudioSource = Make("Speaker", ship.transform, new Vector3(0f, 3f, -2f)).AddComponent<AudioSource>();
        startOfRound.mapScreen = Make("MapScreen", ship.transform, new Vector3(-2f, 1.5f, -3f)).AddComponent<ManualCameraRenderer>();
        startOfRound.levels = levels;
        startOfRound.currentLevel = levels[0];
        startOfRound.unlockablesList = new UnlockablesList { name = "UnlockablesList" };
        GameObject teleporterPrefab = NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs.First(x => x.Prefab.name == "Teleporter").Prefab;
        startOfRound.unlockablesList.unlockables.Add(new UnlockableItem { unlockableName = "Teleporter", prefabObject = teleporterPrefab });
        teleporterPrefab.GetComponent<PlaceableShipObject>().unlockableID = 0;

        RoundManager roundManager = Root(roots, "RoundManager").AddComponent<RoundManager>();
        roundManager.gameObject.AddComponent<NetworkObject>();
        roundManager.playersManager = startOfRound;

        Root(roots, "QuickMenu").AddComponent<QuickMenuManager>().testAllEnemiesLevel = testLevel;
        Root(roots, "Terminal").AddComponent<Terminal>().gameObject.AddComponent<NetworkObject>();

        IngamePlayerSettings settings = Root(roots, "IngamePlayerSettings").AddComponent<IngamePlayerSettings>();
        settings.playerInput = settings.gameObject.AddComponent<PlayerInput>();
        settings.playerInput.actions = new InputActionAsset { name = "InputActions" };
        InputActionMap movement = settings.playerInput.actions.AddActionMap("Movement");
        foreach (string action in new[] { "Sprint", "Jump" })
        {
            movement.AddAction(action).Enable();
        }

        GameNetworkManager.Instance.localPlayerController = players[0];

        // Scene load: everything wakes, StartOfRound last, as it reads the others.
        roots.Remove(startOfRound.gameObject);
        roots.Add(startOfRound.gameObject);
        // Unity sets no order of waking between the objects of a loaded scene. Here the roots wake
        // in list order, so StartOfRound, moved to the end just above, wakes last.
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
        if (NetworkManager.Singleton.IsListening)
        {
            foreach (GameObject root in roots)
            {
                foreach (NetworkObject networkObject in root.GetComponentsInChildren<NetworkObject>())
                {
                    // In Netcode for GameObjects, the library spawns objects that are placed in a
                    // scene once the host starts. Here each one is spawned by hand, with
                    // destroyWithScene set, and only if the host is already listening.
                    networkObject.Spawn(true);
                }
            }
            // The teleporter was bought before: it is spawned on the ship as saved furniture is.
            GameObject teleporter = Object.Instantiate(teleporterPrefab, ship.transform);
            teleporter.GetComponent<NetworkObject>().Spawn();
            startOfRound.SpawnedShipUnlockables.Add(0, teleporter);
        }
    }

    private static PlayerControllerB MakePlayer(List<GameObject> roots, int index, bool connected, Vector3 shipPosition)
    {
        GameObject root = Root(roots, index == 0 ? "Player" : "Player (" + index + ")");
        // Slots nobody has joined wait out of the world.
        root.transform.position = connected ? shipPosition : new Vector3(index * 10f, -1000f, -1000f);
        root.tag = "Player";
        root.layer = LayerMask.NameToLayer("Player");
        root.AddComponent<NetworkObject>();
        BoxCollider body = root.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        body.size = new Vector3(0.6f, 2f, 0.6f);
        PlayerControllerB player = root.AddComponent<PlayerControllerB>();
        player.playerClientId = (ulong)index;
        player.actualClientId = (ulong)index;
        player.playerUsername = "Player #" + index;
        player.isPlayerControlled = connected;

        BoxCollider physicsBox = Make("PlayerPhysicsBox", root.transform, Vector3.zero, null, "Player").AddComponent<BoxCollider>();
        physicsBox.center = body.center;
        physicsBox.size = body.size;

        Transform spine = Make("spine", Make("metarig", Make("ScavengerModel", root.transform, Vector3.zero).transform, Vector3.zero).transform, new Vector3(0f, 0.9f, 0f)).transform;
        Transform chest = Make("spine.002", Make("spine.001", spine, new Vector3(0f, 0.3f, 0f)).transform, new Vector3(0f, 0.3f, 0f)).transform;
        player.thisPlayerBody = spine;
        player.playerGlobalHead = Make("spine.003", chest, new Vector3(0f, 0.3f, 0f)).transform;

        Transform cameraContainer = Make("CameraContainer", root.transform, new Vector3(0f, 1.6f, 0f)).transform;
        cameraContainer.gameObject.AddComponent<Animator>();
        player.gameplayCamera = Make("MainCamera", cameraContainer, Vector3.zero).AddComponent<Camera>();
        player.localVisor = Make("Visor", player.gameplayCamera.transform, Vector3.zero).transform;
        Make("ScavengerHelmet", player.localVisor, Vector3.zero);
        player.helmetLight = Make("HelmetLight", player.gameplayCamera.transform, Vector3.zero).AddComponent<Light>();
        player.serverItemHolder = Make("ItemHolder", player.gameplayCamera.transform, new Vector3(0.3f, -0.3f, 0.5f)).transform;
        player.mapRadarDotAnimator = Make("MapDot", Make("Misc", root.transform, Vector3.zero).transform, Vector3.zero).AddComponent<Animator>();
        return player;
    }

    private static SelectableLevel Level(string planet, string risk, LevelWeatherType weather, int flowerman, int crawler, int spider, int centipede, int girl, int blob)
    {
        var level = new SelectableLevel { name = planet + "Level", PlanetName = planet, riskLevel = risk, currentWeather = weather };
        int[] rarities = { flowerman, crawler, spider, centipede, girl, blob };
        string[] inside = { "Flowerman", "Crawler", "SandSpider", "Centipede", "DressGirl", "Blob" };
        for (int i = 0; i < inside.Length; i++)
        {
            level.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = EnemyTypes[inside[i]], rarity = rarities[i] });
        }
        level.OutsideEnemies.Add(new SpawnableEnemyWithRarity { enemyType = EnemyTypes["MouthDog"], rarity = 50 });
        return level;
    }

    private static GameObject Root(List<GameObject> roots, string name)
    {
        GameObject root = Inactive(name);
        roots.Add(root);
        return root;
    }

    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // A prefab is built inactive (nothing wakes), taken out of the scene, and stays active as an asset.
    private static GameObject AsAsset(GameObject prefab)
    {
        Engine.MakeAsset(prefab);
        prefab.SetActive(true);
        return prefab;
    }

    internal static GameObject Make(string name, Transform parent, Vector3 localPosition, string tag = null, string layer = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        if (tag != null)
        {
            go.tag = tag;
        }
        if (layer != null)
        {
            go.layer = LayerMask.NameToLayer(layer);
        }
        return go;
    }
}
