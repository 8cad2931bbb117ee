/*
 * Keeps a static registry of enemy prefabs and of per-level spawn weights, and on the host spawns
 * and despawns networked enemies from it. Prefabs enter through RegisterEnemy and are then tied to
 * levels with AddEnemyToLevel. SpawnRandomEnemy picks a batch sized by hazard level and time of
 * day, and each pick spawns only if it is under its cap and passes a random roll against
 * GetCalculatedChance. Spawned AIs are tracked in currentEnemies, which both the cap check and
 * ClearEnemies read.
 */
using DiversityRemastered.Monsters;
using DiversityRemastered.Patches;
using DiversityRemastered.ScriptableObjects;
using GameNetcodeStuff;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using System;
using System.Linq;

namespace DiversityRemastered.Misc
{
    public class DiversityAIManager : NetworkBehaviour
    {
        /// <summary>
        /// Spawning instantiates the first entry here whose DiversityAI points at the requested
        /// DiversityEnemy.
        /// </summary>
        private static List<GameObject> RegisteredEnemies = new List<GameObject>();

        /// <summary>
        /// Holds one entry per SelectableLevel, each carrying that level's weighted enemies.
        /// </summary>
        private static List<DiversityLevel> levels = new List<DiversityLevel>();

        /// <summary>
        /// Live AIs spawned by this host. EnemyCanSpawn counts against this list, and ClearEnemies
        /// despawns and empties it.
        /// </summary>
        public List<DiversityAI> currentEnemies = new List<DiversityAI>();

        private void Awake()
        {
            Instance = this;

            // The static level table is replaced here, so only AddEnemyToLevel calls made after
            // this Awake are kept. Registered prefabs survive.
            levels = new List<DiversityLevel>();
        }

        public static DiversityAIManager Instance { get; private set; }

        /** Summary: Register a enemy to spawn
         * 
         * @param prefab referring to the AI prefab
         */
        public static void RegisterEnemy(GameObject prefab)
        {
            // A prefab asset has a scene with a null name while a scene instance does not, so only
            // assets pass this check.
            if (prefab.scene.name == null)
            {
                if (!prefab.GetComponent<NetworkObject>())
                    Diversity.mls.LogError(prefab.name + " must have a Network Object!");
                // Registration stops here unless the prefab carries a DiversityAI with a
                // diversityEnemy. On success the prefab is both stored here and passed on for
                // network prefab registration.
                if (prefab.GetComponent<DiversityAI>())
                {
                    if (prefab.GetComponent<DiversityAI>().diversityEnemy == null)
                    {
                        Diversity.mls.LogDebug(prefab.name + " is incorrectly setup!");
                        return;
                    }

                    RegisteredEnemies.Add(prefab);
                    GameNetworkManagerPatch.RegisterPrefab(prefab);

                    Diversity.mls.LogDebug(prefab.name + " as been registered!");
                }
                else Diversity.mls.LogError(prefab.name + " must be a DiversityAI!");
            }
            else Diversity.mls.LogError(prefab.name + " must not be an instance of a prefab!");
        }

        /// <summary>
        /// Adds the enemy with its weight to the level, creating the level's entry on first use.
        /// The enemy must already have a registered prefab, and it may be added to a given level
        /// only once. Either failure logs an error and changes nothing.
        /// </summary>
        public static void AddEnemyToLevel(DiversityEnemy enemy, SelectableLevel level, int weight)
        {
            if (RegisteredEnemies.Any(x => x.GetComponent<DiversityAI>().diversityEnemy == enemy))
            {
                if (levels.Where(x => x.level == level).ToArray().Length != 0)
                {
                    if (levels.Where(x => x.level == level).ToArray()[0].enemiesWithWeight
                        .Any(x => x.enemy == enemy))
                    {
                        Diversity.mls.LogError(enemy.name + " already has been registered to " + level.PlanetName + "!");
                        return;
                    }
                }

                // newLevel is used only when the level has no entry yet.
                var newLevel = new DiversityLevel();
                var enemyWithWeight = new DiversityEnemyWithWeight();
                enemyWithWeight.enemy = enemy;
                enemyWithWeight.weight = weight;

                if (levels.Where(x => x.level == level).ToArray().Length != 0)
                {
                    foreach (var l in levels)
                    {
                        if (l.level == level)
                        {
                            l.enemiesWithWeight.Add(enemyWithWeight);
                        }
                    }
                }
                else
                {
                    newLevel.level = level;
                    newLevel.enemiesWithWeight.Add(enemyWithWeight);

                    levels.Add(newLevel);
                }

                // Uses the level overload, so the logged chance is measured against that level's
                // own vanilla enemy rarities.
                var calculatedChance = GetCalculatedChance(enemyWithWeight, level, true) * 100;
                Diversity.mls.LogDebug(
                    string.Format("{0} has been registered to {1} with a weight of {2}! Calculated spawn chance: {3}%",
                        enemy.name, level.PlanetName, weight, calculatedChance));
            }
            else
            {
                Diversity.mls.LogError(enemy.name + " must be registered!");
            }
        }

        /// <summary>
        /// When the current moon has no Diversity entry or no prefab is registered, nothing is
        /// spawned.
        /// </summary>
        public void SpawnRandomEnemy()
        {
            if (CurrentLevelExist() && RegisteredEnemies.Count > 0) SpawnBatch(SelectBatchOfEnemy());
            else Diversity.mls.LogDebug("Current level doesn't exist in Diversity's registery! Spawning will revert to vanilla and no DiversityAI enemies will spawn.");
        }

        public bool CurrentLevelExist()
        {
            return levels.Where(x => x.level == StartOfRound.Instance.currentLevel).ToArray().Length != 0;
        }

        /// <summary>
        /// Throws if the current level has no entry, so CurrentLevelExist must be checked first.
        /// </summary>
        public DiversityLevel CurrentLevel()
        {
            return levels.Where(x => x.level == StartOfRound.Instance.currentLevel).ToArray()[0];
        }

        /// <summary>
        /// Each picked entry spawns only if its cap still has room at that moment and a uniform
        /// roll falls under its chance. For example, a chance of 0.28 spawns about 28% of the time.
        /// Rechecking the cap here also covers one enemy picked several times in a batch.
        /// </summary>
        private void SpawnBatch(DiversityEnemyWithWeight[] batch)
        {
            Diversity.mls.LogDebug("Spawning batch of enemies!");

            foreach (var enemy in batch)
            {
                if (EnemyCanSpawn(enemy.enemy) && UnityEngine.Random.value < GetCalculatedChance(enemy))
                {
                    SpawnEnemy(enemy);
                }
            }
        }

        /// <summary>
        /// Only the host instantiates and network-spawns; on clients the call has no effect. Throws
        /// if no registered prefab matches. Adding the AI to currentEnemies before OnSpawn makes it
        /// count toward its cap.
        /// </summary>
        public void SpawnEnemy(DiversityEnemyWithWeight enemy)
        {
            if (IsHost)
            {
                var pickedEnemy = Instantiate(RegisteredEnemies
                    .Where(x => x.GetComponent<DiversityAI>().diversityEnemy == enemy.enemy).ToArray()[0]);
                
                pickedEnemy.GetComponent<NetworkObject>().Spawn();

                var ai = pickedEnemy.GetComponent<DiversityAI>();
                currentEnemies.Add(ai);
                ai.OnSpawn();

                Diversity.mls.LogDebug(ai.enemyName+" just spawned!");
            }
        }

        /// <summary>
        /// Works like the weighted overload, but takes the enemy directly with no weight.
        /// </summary>
        public void SpawnEnemy(DiversityEnemy enemy)
        {
            if (IsHost)
            {
                var pickedEnemy = Instantiate(RegisteredEnemies
                    .Where(x => x.GetComponent<DiversityAI>().diversityEnemy == enemy).ToArray()[0]);
                
                pickedEnemy.GetComponent<NetworkObject>().Spawn();

                var ai = pickedEnemy.GetComponent<DiversityAI>();
                currentEnemies.Add(ai);
                ai.OnSpawn();

                Diversity.mls.LogDebug(ai.enemyName+" just spawned!");
            }
        }

        /// <summary>
        /// Host only. After despawning every tracked enemy, the list is emptied so later cap checks
        /// start from zero.
        /// </summary>
        public void ClearEnemies()
        {
            if (IsHost)
            {
                foreach (var enemy in currentEnemies)
                {
                    enemy.gameObject.GetComponent<NetworkObject>().Despawn();
                }

                currentEnemies.Clear();
            }
        }

        /// <summary>
        /// Batch size starts at 1 for d, c or an unknown risk, 2 for b, and 3 for a or s. The
        /// letter is read after lowering its case and dropping any plus or minus signs.
        /// </summary>
        private DiversityEnemyWithWeight[] SelectBatchOfEnemy()
        {
            var enemiesInBatch = 0;
            var risk = StartOfRound.Instance.currentLevel.riskLevel.ToLower().Replace("-", "").Replace("+", "");

            if (risk == "d" || risk == "c") enemiesInBatch++;
            else if (risk == "b") enemiesInBatch += 2;
            else if (risk == "a" || risk == "s") enemiesInBatch += 3;
            else enemiesInBatch++;

            // Adds floor((time - 0.5) * 5): -3 at normalized time 0, 0 at 0.5 and +2 at 1. An s
            // moon therefore gets 0 picks at dawn and 5 at the end of the day, and a total of zero
            // or less yields an empty batch.
            enemiesInBatch += Mathf.FloorToInt((TimeOfDay.Instance.normalizedTimeOfDay - .5f) * 5);

            var selectedEnemies = new List<DiversityEnemyWithWeight>();

            var safety = 0;

            // The list is copied, so removing capped enemies below leaves the level's own list
            // intact.
            var enemies = new List<DiversityEnemyWithWeight>(CurrentLevel().enemiesWithWeight);

            for (var i = 0; i < enemiesInBatch; i++)
            {
                if (enemies.Count < 1)
                {
                    Diversity.mls.LogDebug("No enemies available to spawn! Canceling the pick...");
                    break;
                }

                // Picks uniformly with replacement. Weight does not affect selection, only the
                // later roll, and one enemy can fill several slots.
                var enemy = enemies[UnityEngine.Random.Range(0, enemies.Count)];
                if (EnemyCanSpawn(enemy.enemy))
                {
                    selectedEnemies.Add(enemy);
                }
                else
                {
                    // A capped enemy is dropped and its slot retried. The loop ends only when the
                    // batch is full, the pool is empty, or 50 attempts have been made.
                    i--;
                    enemies.Remove(enemy);
                }

                safety++;

                if (safety >= 50)
                {
                    Diversity.mls.LogDebug("Attemps to pick an enemy for a batch exceeded 50! Canceling the pick...");
                    break;
                }
            }

            return selectedEnemies.ToArray();
        }

        /// <summary>
        /// Stays true while the number of live instances of this enemy is below enemyMaxAmount, so
        /// a max of 0 blocks it entirely.
        /// </summary>
        private bool EnemyCanSpawn(DiversityEnemy enemy)
        {
            return currentEnemies.Where(x => x.diversityEnemy == enemy).ToArray().Length < enemy.enemyMaxAmount;
        }

        /// <summary>
        /// The chance is weight over (weight + the current level's vanilla rarities), times the
        /// hazard multiplier, plus the same fraction times the time multiplier. It is then raised
        /// by average insanity and clamped to 0..1. Example: weight 20 with rarities 80 gives 0.2;
        /// a b moon at time 0.5 gives 0.2*1.15 + 0.2*0.25 = 0.28, and average insanity 0.5 makes it
        /// 0.42.
        /// </summary>
        private static float GetCalculatedChance(DiversityEnemyWithWeight enemyWithWeight, bool ignoreLog = false)
        {
            var hazardMultiplier = 1f;
            var timeMultiplier = 0f;

            var enemy = enemyWithWeight.enemy;

            if (enemy.spawnAffectedByHazardLevel)
            {
                switch (StartOfRound.Instance.currentLevel.riskLevel.ToLower().Replace("-", "").Replace("+", ""))
                {
                    case "d":
                        hazardMultiplier += .05f;
                        break;
                    case "c":
                        hazardMultiplier += .1f;
                        break;
                    case "b":
                        hazardMultiplier += .15f;
                        break;
                    case "a":
                        hazardMultiplier += .2f;
                        break;
                    case "s":
                        hazardMultiplier += .25f;
                        break;
                    default:
                        // An unrecognized risk letter gives no hazard bonus.
                        hazardMultiplier = 1f;
                        break;
                }
            }

            if (enemy.spawnAffectedByCurrentTime)
            {
                timeMultiplier = TimeOfDay.Instance.normalizedTimeOfDay / 2;
            }

            var rarityTotal = 0;

            rarityTotal += enemyWithWeight.weight;

            foreach (var enemyselect in StartOfRound.Instance.currentLevel.Enemies)
            {
                rarityTotal += enemyselect.rarity;
            }

            var percentage = enemyWithWeight.weight / (float)rarityTotal;
            var calculatedChance = percentage * hazardMultiplier + percentage * timeMultiplier;
            var calculatedChance2 = Mathf.Clamp01(enemy.spawnAffectedAverageInsanity
                ? calculatedChance + (calculatedChance * GetAverageInsanity(ignoreLog))
                : calculatedChance);

            if (!ignoreLog)
                Diversity.mls.LogDebug(
                    string.Format("Calculated chance of {0} in {1}: {2}%", enemyWithWeight.enemy.name,
                        StartOfRound.Instance.currentLevel.PlanetName, calculatedChance2 * 100));

            return calculatedChance2;
        }

        /// <summary>
        /// Uses the same formula, but the rarity total comes from the given level rather than the
        /// current one.
        /// </summary>
        private static float GetCalculatedChance(DiversityEnemyWithWeight enemyWithWeight, SelectableLevel level, bool ignoreLog = false)
        {
            var hazardMultiplier = 1f;
            var timeMultiplier = 0f;

            var enemy = enemyWithWeight.enemy;

            if (enemy.spawnAffectedByHazardLevel)
            {
                switch (StartOfRound.Instance.currentLevel.riskLevel.ToLower().Replace("-", "").Replace("+", ""))
                {
                    case "d":
                        hazardMultiplier += .05f;
                        break;
                    case "c":
                        hazardMultiplier += .1f;
                        break;
                    case "b":
                        hazardMultiplier += .15f;
                        break;
                    case "a":
                        hazardMultiplier += .2f;
                        break;
                    case "s":
                        hazardMultiplier += .25f;
                        break;
                    default:
                        hazardMultiplier = 1f;
                        break;
                }
            }

            if (enemy.spawnAffectedByCurrentTime)
            {
                timeMultiplier = TimeOfDay.Instance.normalizedTimeOfDay / 2;
            }

            var rarityTotal = 0;

            rarityTotal += enemyWithWeight.weight;

            foreach (var enemyselect in level.Enemies)
            {
                rarityTotal += enemyselect.rarity;
            }

            var percentage = enemyWithWeight.weight / (float)rarityTotal;
            var calculatedChance = percentage * hazardMultiplier + percentage * timeMultiplier;
            var calculatedChance2 = Mathf.Clamp01(enemy.spawnAffectedAverageInsanity
                ? calculatedChance + (calculatedChance * GetAverageInsanity(ignoreLog))
                : calculatedChance);

            if (!ignoreLog)
                Diversity.mls.LogDebug(
                    string.Format("Calculated chance of {0} in {1}: {2}%", enemyWithWeight.enemy.name,
                        level.PlanetName, calculatedChance2 * 100));

            return calculatedChance2;
        }

        /// <summary>
        /// Returns the mean insanity of controlled, living players divided by the maxInsanityLevel
        /// of the last such player. For example, levels 10 and 30 with a max of 50 give 0.4.
        /// Returns 0 when no player qualifies.
        /// </summary>
        private static float GetAverageInsanity(bool ignoreLog = false)
        {
            var allPlayers = StartOfRound.Instance.allPlayerScripts.Where(x => x.isPlayerControlled && !x.isPlayerDead)
                .ToArray();

            if (allPlayers.Length < 1)
            {
                if (!ignoreLog) Diversity.mls.LogDebug("Calculated average insanity: 0");
                return 0;
            }

            var insanity = 0f;
            var maxInsanity = 50f;

            foreach (var player in allPlayers)
            {
                insanity += player.insanityLevel;
                maxInsanity = player.maxInsanityLevel;
            }

            if (!ignoreLog)
                Diversity.mls.LogDebug(string.Format("Calculated average insanity: {0}",
                    (insanity / allPlayers.Length) / maxInsanity));
            return (insanity / allPlayers.Length) / maxInsanity;
        }

        /// <summary>
        /// After each level is generated, the RoundManager patch replaces these with a copy of the
        /// powered lights and the steam valves found in the scene.
        /// </summary>
        public List<Light> lights = new List<Light>();
        public List<SteamValveHazard> valves = new List<SteamValveHazard>();
    }

    /// <summary>
    /// Pairs a level with its weighted Diversity enemies; AddEnemyToLevel keeps at most one entry
    /// per enemy here.
    /// </summary>
    public class DiversityLevel
    {
        public SelectableLevel level;
        public List<DiversityEnemyWithWeight> enemiesWithWeight = new List<DiversityEnemyWithWeight>();
    }

    /// <summary>
    /// The weight is set against the vanilla enemy rarities of the level when the spawn chance is
    /// computed.
    /// </summary>
    public class DiversityEnemyWithWeight
    {
        public DiversityEnemy enemy;
        public int weight;
    }
}
