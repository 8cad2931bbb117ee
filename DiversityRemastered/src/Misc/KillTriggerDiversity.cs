/*
 * Kills any player whose collider enters the trigger, using the configured cause of death, and
 * turns off DiversityManager's ambience.
 */
using UnityEngine;

namespace DiversityRemastered.Misc;

internal class KillTriggerDiversity : MonoBehaviour {
	public bool move = false;
	public CauseOfDeath cause = CauseOfDeath.Abandoned;
	private void OnTriggerEnter(Collider col) {
		if (col.gameObject.TryGetComponent(out GameNetcodeStuff.PlayerControllerB player)) {
			Diversity.mls.LogInfo("Player fell in a hole!");
			// Both branches pass the value of cause.
			if (cause != CauseOfDeath.Abandoned)
				player.KillPlayer(Vector3.zero, false, cause);
			else {
				player.KillPlayer(Vector3.zero, false, CauseOfDeath.Abandoned);
			}
			DiversityManager.ambience.enabled = false;
		}
	}
}
