/*
 * Fires a one-time jumpscare for the player tracked by the StairsManager. Without needsLOS, the
 * player's physics box entering the trigger starts it at once. With needsLOS, entering only shows
 * the walker, and Update starts the jumpscare when the player gains line of sight to LOSPos.
 * triggered keeps it to one run.
 */
using DiversityRemastered.Player;
using GameNetcodeStuff;
using System.Collections;
using UnityEngine;
namespace DiversityRemastered.Misc;

public class StairJumpscare : MonoBehaviour
{
    public StairsManager manager;
    public GameObject walker;
    public Transform LOSPos;
    public bool needsLOS = false;
    public bool triggered = false;
    private void OnTriggerEnter(Collider col)
    {
        // Matches the player's physics box child by name and reads PlayerControllerB from its
        // parent.
        if (col.gameObject.name == "PlayerPhysicsBox")
        {
            PlayerControllerB player = col.transform.parent.GetComponent<PlayerControllerB>();
            if (!player) return;
            if (player == manager.player)
            {
                if (needsLOS && !triggered)
                {
                    if (!walker.activeSelf)
                    {
                        walker.SetActive(true);
                    }
                }
                else
                {
                    if (!triggered)
                    {
                        triggered = true;
                        StartCoroutine(Jumpscare());
                    }
                }
            }
        }
    }
    private void Update()
    {
        if (!triggered && needsLOS)
        {
            // Needs both line of sight and the walker already shown, so seeing LOSPos before
            // entering the trigger does nothing.
            if (manager.player.HasLineOfSightToPosition(LOSPos.position))
            {
                if (walker.activeSelf)
                {
                    triggered = true;
                    StartCoroutine(Jumpscare());
                }
            }
        }
    }
    IEnumerator Jumpscare()
    {
        // 0.15 s after triggering, shows the walker and flashes fullscreenPass2 for 0.1 s, then
        // blinks, plays a heartbeat and hides the walker.
        yield return new WaitForSeconds(.15f);
        walker.SetActive(true);
        DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 1f);
        yield return new WaitForSeconds(.1f);
        DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 0);
        StartCoroutine(DiversityManager.Blink());
        DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.HeartBeat, false, 1f);
        walker.SetActive(false);
    }
}
