/*
 * A Harmony postfix on TimeOfDay.SyncNewProfitQuotaClientRpc. When the speaker option is on, it
 * plays a random SpeakerQuota clip for the first quota sync and a SpeakerQuotaAgain clip after
 * that, unless the ship speaker is already playing.
 */
using Unity;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Patches;

[HarmonyLib.HarmonyPatch(typeof(TimeOfDay))]
class TimeOfDayPatch
{
    /// <summary>
    /// Static, so it lasts for the whole process. It is cleared even when the speaker was busy, in
    /// which case the first-quota clip never plays.
    /// </summary>
    private static bool firstQuota = true;
    
    [HarmonyLib.HarmonyPatch(typeof(TimeOfDay), "SyncNewProfitQuotaClientRpc")]
    [HarmonyLib.HarmonyPostfix]
    static void SyncNewProfitQuotaClientRpc()
    {
        if (Configuration.speaker.Value)
        {
            if (firstQuota)
            {
                firstQuota = false;
                if (!StartOfRound.Instance.speakerAudioSource.isPlaying)
                    StartOfRound.Instance.speakerAudioSource.PlayOneShot(DiversitySoundManager
                        .GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerQuota));
            }
            else
            {
                if (!StartOfRound.Instance.speakerAudioSource.isPlaying)
                    StartOfRound.Instance.speakerAudioSource.PlayOneShot(DiversitySoundManager
                        .GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerQuotaAgain));
            }
        }
    }
}
