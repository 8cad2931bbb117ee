using UnityEngine;

namespace DiversityRemastered.ScriptableObjects
{
    /// <summary>
    /// Spawn settings shared by a DiversityAI prefab and its level weights in DiversityAIManager.
    /// </summary>
    public class DiversityEnemy : ScriptableObject
    {
        public int enemyMaxAmount;
        public bool spawnAffectedByHazardLevel;
        public bool spawnAffectedByCurrentTime;
        public bool spawnAffectedAverageInsanity;
    }
}
