// Stand-in for the host game: the day clock (hours of a landed day), the weather effects and the profit quota
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance;

    public float lengthOfHours = 100f;
    public int numberOfHours = 7;
    public float totalTime;
    public float currentDayTime;
    public bool currentDayTimeStarted;
    public float normalizedTimeOfDay;
    public int hour;

    public LevelWeatherType currentLevelWeather = LevelWeatherType.None;
    // One effect object per weather, by its value.
    public GameObject[] effects = new GameObject[0];

    public int startingQuota = 130;
    public int profitQuota = 130;
    public int quotaFulfilled;
    public int deadlineDays = 3;
    public int daysUntilDeadline = 3;

    private void Awake()
    {
        Instance = this;
        totalTime = lengthOfHours * numberOfHours;
    }

    private void Update()
    {
        if (!currentDayTimeStarted)
        {
            return;
        }
        currentDayTime = Mathf.Min(currentDayTime + Time.deltaTime, totalTime);
        normalizedTimeOfDay = currentDayTime / totalTime;
        hour = (int)(currentDayTime / lengthOfHours);
    }

    public void StartDay(SelectableLevel level)
    {
        currentDayTime = 0f;
        normalizedTimeOfDay = 0f;
        hour = 0;
        currentLevelWeather = level.currentWeather;
        currentDayTimeStarted = true;
        SetWeatherEffects();
    }

    // The weather is seen by the local player only while outside.
    public void SetWeatherEffects()
    {
        PlayerControllerB player = StartOfRound.Instance.localPlayerController;
        bool outside = player != null && !player.isInsideFactory && !StartOfRound.Instance.inShipPhase;
        for (int i = 0; i < effects.Length; i++)
        {
            effects[i].SetActive(outside && i == (int)currentLevelWeather);
        }
    }

    // The quota was met at the deadline: the next one is half again as high, the surplus pays overtime.
    public void SetNewProfitQuota()
    {
        int overtimeBonus = Mathf.Max(0, (quotaFulfilled - profitQuota) / 5);
        SyncNewProfitQuotaClientRpc(profitQuota + Mathf.RoundToInt(profitQuota * 0.5f), overtimeBonus, quotaFulfilled);
    }

    [ClientRpc]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncNewProfitQuotaClientRpc(int newProfitQuota, int overtimeBonus, int fulfilledQuota)
    {
        profitQuota = newProfitQuota;
        quotaFulfilled = 0;
        daysUntilDeadline = deadlineDays;
        Debug.Log("New profit quota: " + newProfitQuota + " (fulfilled " + fulfilledQuota + ", overtime " + overtimeBonus + ")");
    }

    public void ResetQuota()
    {
        profitQuota = startingQuota;
        quotaFulfilled = 0;
        daysUntilDeadline = deadlineDays;
    }
}
