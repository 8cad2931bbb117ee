// Stand-in for the host game: the ship scene's round flow (players, landing, end of day, quota deadline, ship reset)
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public PlayerControllerB localPlayerController;
    public bool allPlayersDead;
    public int collidersAndRoomMaskAndDefault;

    public Transform elevatorTransform;
    public Transform playerSpawnPosition;
    public Animator shipAnimator;
    public AudioSource speakerAudioSource;
    public AudioClip shipIntroSpeechSFX;
    public AudioClip zeroDaysLeftAlertSFX;
    public AudioClip firedVoiceSFX;
    public bool hangarDoorsClosed = true;
    public ManualCameraRenderer mapScreen;

    public SelectableLevel[] levels = new SelectableLevel[0];
    public SelectableLevel currentLevel;
    public int randomMapSeed;
    public bool inShipPhase = true;

    public UnlockablesList unlockablesList;
    public Dictionary<int, GameObject> SpawnedShipUnlockables = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Instance = this;
        collidersAndRoomMaskAndDefault = LayerMask.GetMask("Colliders", "Room", "Default");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        mapScreen.targetedPlayer = localPlayerController;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        // The ship leaves by itself once everyone on the moon is dead or the day is over.
        if (!inShipPhase && (allPlayersDead || TimeOfDay.Instance.normalizedTimeOfDay >= 1f))
        {
            ShipLeave();
        }
    }

    // The lever pulled in orbit: the ship lands on the routed moon and its level is generated.
    public void StartGame()
    {
        if (!inShipPhase)
        {
            return;
        }
        inShipPhase = false;
        hangarDoorsClosed = false;
        randomMapSeed = Random.Range(1, 100000000);
        GameNetworkManager.Instance.gameHasStarted = true;
        TimeOfDay.Instance.StartDay(currentLevel);
        RoundManager.Instance.LoadNewLevel(randomMapSeed, currentLevel);
        Debug.Log("Landed on " + currentLevel.PlanetName + " with seed " + randomMapSeed);
    }

    // The lever pulled on the moon.
    public void ShipLeave()
    {
        if (inShipPhase)
        {
            return;
        }
        EndOfGame();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndOfGame()
    {
        inShipPhase = true;
        hangarDoorsClosed = true;
        TimeOfDay.Instance.currentDayTimeStarted = false;
        RoundManager.Instance.UnloadLevel();
        ReviveDeadPlayers();

        // The day is over: the last day before the deadline is announced, the deadline itself settles the quota.
        TimeOfDay time = TimeOfDay.Instance;
        time.daysUntilDeadline--;
        if (time.daysUntilDeadline == 0)
        {
            PlaySpeaker(zeroDaysLeftAlertSFX);
        }
        else if (time.daysUntilDeadline < 0)
        {
            if (time.quotaFulfilled >= time.profitQuota)
            {
                time.SetNewProfitQuota();
            }
            else
            {
                PlaySpeaker(firedVoiceSFX);
                ResetShip();
            }
        }
    }

    public void PlayerHasDied()
    {
        allPlayersDead = !allPlayerScripts.Any(x => x.isPlayerControlled && !x.isPlayerDead);
    }

    // Every connected player (controlled, or dead this round) is back on the ship, alive.
    public void ReviveDeadPlayers()
    {
        foreach (PlayerControllerB player in allPlayerScripts)
        {
            if (!player.isPlayerControlled && !player.isPlayerDead)
            {
                continue;
            }
            if (player.deadBody != null)
            {
                Destroy(player.deadBody.gameObject);
            }
            player.deadBody = null;
            player.isPlayerDead = false;
            player.isPlayerControlled = true;
            player.health = 100;
            player.insanityLevel = 0f;
            player.isInsideFactory = false;
            player.spectatedPlayerScript = null;
            player.TeleportPlayer(playerSpawnPosition.position);
        }
        PlayerHasDied();
    }

    // Fired: the quota starts over and the furniture goes back in place.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetShip()
    {
        TimeOfDay.Instance.ResetQuota();
        PlaySpeaker(shipIntroSpeechSFX);
        ResetShipFurniture();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetShipFurniture()
    {
        foreach (AutoParentToShip furniture in FindObjectsOfType<AutoParentToShip>())
        {
            furniture.ResetPlacement();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisableShipSpeakerLocalClient()
    {
        speakerAudioSource.Stop();
    }

    private void PlaySpeaker(AudioClip clip)
    {
        if (clip != null)
        {
            speakerAudioSource.PlayOneShot(clip);
        }
    }
}

// The ship's monitor: the player it shows and the teleporter beams up.
public class ManualCameraRenderer : MonoBehaviour
{
    public PlayerControllerB targetedPlayer;
}
