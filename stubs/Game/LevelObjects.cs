// Stand-in for the host game: the things a generated level holds (vents, breaker box, steam valve, doors, scan nodes)
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

// A vent an enemy is sent to: it crawls out once the day's clock reaches spawnTime.
public class EnemyVent : MonoBehaviour
{
    public bool occupied;
    public bool ventIsOpen;
    public float spawnTime;
    public EnemyType enemyType;

    private void Update()
    {
        if (occupied && enemyType != null && TimeOfDay.Instance.currentDayTime >= spawnTime && RoundManager.Instance.IsServer)
        {
            RoundManager.Instance.SpawnEnemyFromVent(this);
        }
    }
}

// The facility's power: it is on while no lever is switched off.
public class BreakerBox : NetworkBehaviour
{
    public RoundManager roundManager;
    public int switchCount = 5;
    public int leversSwitchedOff;
    public bool isPowerOn = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchBreaker(bool on)
    {
        leversSwitchedOff = Mathf.Clamp(leversSwitchedOff + (on ? -1 : 1), 0, switchCount);
        bool power = leversSwitchedOff == 0;
        if (power != isPowerOn)
        {
            isPowerOn = power;
            roundManager.SwitchPower(power);
        }
    }
}

// Bursts at its time of day and fills a growing cloud of steam until someone repairs it.
public class SteamValveHazard : MonoBehaviour
{
    public float valveBurstTime;
    public bool valveHasBurst;
    public bool valveHasBeenRepaired;
    public float currentFogSize;
    public float maxFogSize = 6f;

    private void Update()
    {
        if (!valveHasBurst)
        {
            valveHasBurst = TimeOfDay.Instance.currentDayTimeStarted && TimeOfDay.Instance.currentDayTime >= valveBurstTime;
            return;
        }
        currentFogSize = Mathf.Clamp(currentFogSize + (valveHasBeenRepaired ? -Time.deltaTime : Time.deltaTime), 0f, maxFogSize);
    }
}

// A door's lock.
public class DoorLock : NetworkBehaviour
{
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
    public int nodeType;
    public int maxRange;
    public int minRange;
}

namespace DunGen
{
    // A doorway placed by the dungeon generator.
    public class Door : MonoBehaviour
    {
    }
}
