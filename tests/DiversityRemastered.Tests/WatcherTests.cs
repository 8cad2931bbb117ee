/*
 * Tests the mod's enemy spawner and its Watcher in a simulated game. Land restarts with the
 * Watcher setting chosen, seeds Unity's Random with 7 and starts a round. NextHour sets the moon's
 * risk rating, the vanilla rarities and the clock, so that one hourly spawn batch runs. ProbeAI is
 * an empty DiversityAI subclass that ProbePrefab turns into prefabs for the registration rules and
 * the shared sight and chase logic. Log checks go through Logged, and HidingVent finds the Watcher
 * by the vent it occupies and hides.
 */
using System.Linq;
using BepInEx.Logging;
using DiversityRemastered.Items;
using DiversityRemastered.Misc;
using DiversityRemastered.Monsters;
using DiversityRemastered.ScriptableObjects;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace DiversityRemastered.Tests
{
    /// <summary>
    /// Adds nothing, so probe tests see only DiversityAI's own behaviour.
    /// </summary>
    public class ProbeAI : DiversityAI
    {
    }

    public class WatcherTests
    {
        /// <summary>
        /// Loads the Watcher's enemy asset from the main bundle each time it is read.
        /// </summary>
        private static DiversityEnemy WatcherEnemy => ContentLoader.MainAssets.LoadAsset<DiversityEnemy>("Assets/custom/diversity/Watcher/WatcherEnemy.asset");

        private static void Land(bool watcher = true)
        {
            // Starts once if the setting doesn't exist yet, so that it can be assigned.
            if (Configuration.watcher == null) Game.Start();
            Configuration.watcher.Value = watcher;
            try
            {
                Game.Start();
            }
            finally
            {
                // The following Game.Start runs with the chosen value, which is restored right
                // after.
                Configuration.watcher.Value = true;
            }
            // Fixed seed, so the spawn rolls repeat from run to run.
            Random.InitState(7);
            StartOfRound.Instance.StartGame();
            // One frame lets the round's start-up run before the test moves the clock.
            Engine.Frame();
        }

        // Sets the moon's rating and vanilla rarities; the clock goes to that part of the day and its hour's batch.
        private static void NextHour(string risk, int rarity, float dayPart)
        {
            StartOfRound.Instance.currentLevel.riskLevel = risk;
            StartOfRound.Instance.currentLevel.Enemies.ForEach(x => x.rarity = rarity);
            TimeOfDay.Instance.currentDayTime = TimeOfDay.Instance.totalTime * dayPart;
            // The hour is worked out from the new time so the two agree, and the 0.1 s step then
            // runs that hour's batch.
            RoundManager.Instance.currentHour = (int)(TimeOfDay.Instance.currentDayTime / TimeOfDay.Instance.lengthOfHours);
            Engine.Step(0.1f);
        }

        /// <summary>
        /// True when any captured log line contains the text.
        /// </summary>
        private static bool Logged(string text) => Logger.Lines.Any(x => x.Contains(text));

        private static WatcherAI SpawnWatcher()
        {
            DiversityAIManager.Instance.SpawnEnemy(WatcherEnemy);
            // The 1.5 s step gives the Watcher time to settle before it is looked up.
            Engine.Step(1.5f);
            return Object.FindObjectOfType<WatcherAI>();
        }

        /// <summary>
        /// The Watcher's vent is the one that is occupied with its object inactive; this returns
        /// null if there is none and throws if there is more than one.
        /// </summary>
        private static EnemyVent HidingVent() => RoundManager.Instance.allEnemyVents.SingleOrDefault(x => x.occupied && !x.gameObject.activeSelf);

        private static GameObject ProbePrefab(DiversityEnemy enemy, bool ai = true)
        {
            var go = new GameObject("Probe");
            // The object stays inactive while components are added, so their Awake waits until it
            // is complete.
            go.SetActive(false);
            go.AddComponent<NetworkObject>();
            // With ai false the prefab has no DiversityAI, which registration must refuse.
            if (ai)
            {
                var probe = go.AddComponent<ProbeAI>();
                probe.enemyName = "Probe";
                probe.diversityEnemy = enemy;
                probe.autoSetupScanNode = probe.automaticAlert = false;
                probe.viewPoint = go.transform;
                probe.targetMask = LayerMask.GetMask("Player");
                probe.obstacleMask = LayerMask.GetMask("Room", "Colliders");
            }
            Engine.MakeAsset(go).SetActive(true);
            return go;
        }

        [Fact]
        public void HourlyBatchSpawnsTheWatcherByChanceUpToItsMax()
        {
            Land();
            // Even very large vanilla rarities at 0.6 of the day spawn no Watcher.
            NextHour("A", 1000000, 0.6f);
            Assert.Empty(Object.FindObjectsOfType<WatcherAI>());

            NextHour("A", 0, 0.9f);
            NextHour("S", 0, 0.99f);
            // The batches at 0.9 and 0.99 of the day, the second on an S-rated moon, leave exactly
            // one spawned Watcher.
            Assert.True(Object.FindObjectsOfType<WatcherAI>().Single().NetworkObject.IsSpawned);
        }

        [Fact]
        public void TheNextDaysBatchSpawnsANewWatcherAndTheOldOneIsGone()
        {
            Land();
            NextHour("S", 0, 0.99f);
            var first = Object.FindObjectsOfType<WatcherAI>().Single();
            StartOfRound.Instance.ShipLeave();
            Engine.Step(1f);
            StartOfRound.Instance.StartGame();
            Engine.Frame();
            NextHour("S", 0, 0.99f);
            // Leaving and starting a new day destroys the first Watcher, and that day's batch
            // spawns one new one.
            Assert.False(first);
            Assert.True(Object.FindObjectsOfType<WatcherAI>().Single().NetworkObject.IsSpawned);
        }

        [Fact]
        public void NoEntrySpawnsNoneButACustomEnemySpawnsAsManyAsTheBatch()
        {
            Game.Start();
            // A custom enemy allowing up to 10, registered before the round starts.
            var enemy = new DiversityEnemy { name = "Probe", enemyMaxAmount = 10 };
            DiversityAIManager.RegisterEnemy(ProbePrefab(enemy));
            Land(watcher: false);
            // With the Watcher off, the level has no registry entry and the spawner logs that.
            Assert.True(Logged("Current level doesn't exist in Diversity's registery!"));
            DiversityAIManager.AddEnemyToLevel(enemy, StartOfRound.Instance.currentLevel, 50);
            // "B+" counts as B: two picks, one more at 0.8 of the day.
            NextHour("B+", 0, 0.8f);
            // Three spawned probes, fewer than the maximum of 10, so the batch size alone sets the
            // count.
            Assert.Equal(3, Object.FindObjectsOfType<ProbeAI>().Count(x => x.NetworkObject.IsSpawned));
        }

        [Fact]
        public void BadPrefabsAndDoubleEntriesAreRefused()
        {
            Land();
            var fromScene = new DiversityEnemy { name = "FromScene" };
            // Each refusal must log its own line: a prefab without DiversityAI, a scene instance,
            // an enemy added to a level before being registered, and the Watcher added a second
            // time.
            DiversityAIManager.RegisterEnemy(ProbePrefab(null, ai: false));
            DiversityAIManager.RegisterEnemy(Object.Instantiate(ProbePrefab(fromScene)));
            DiversityAIManager.AddEnemyToLevel(fromScene, StartOfRound.Instance.currentLevel, 10);
            DiversityAIManager.AddEnemyToLevel(WatcherEnemy, StartOfRound.Instance.currentLevel, 10);
            Assert.True(Logged("Probe must be a DiversityAI!") && Logged("Probe(Clone) must not be an instance of a prefab!"));
            Assert.True(Logged("FromScene must be registered!") && Logged("WatcherEnemy already has been registered to Calder!"));
        }

        [Fact]
        public void WatcherHidesInAFreeVanillaVent()
        {
            Land();
            var vents = RoundManager.Instance.allEnemyVents;
            // Every vent is occupied except the first two, and the second is renamed ModdedVent.
            foreach (var vent in vents) vent.occupied = vent != vents[0] && vent != vents[1];
            vents[1].gameObject.name = "ModdedVent";
            var watcher = SpawnWatcher();
            Engine.Step(5f);
            Assert.Same(vents[0], HidingVent());
            Assert.False(vents[1].occupied);
            // Only vents[0] is chosen; the renamed vent stays free, and the Watcher sits at the
            // chosen vent's position.
            Assert.Equal(vents[0].transform.position, watcher.transform.position);
        }

        [Fact]
        public void TouchingTheDetectorGetsThePlayerKilledCarriedAndSlammed()
        {
            Land();
            var watcher = SpawnWatcher();
            var vent = HidingVent();
            PlayerControllerB local = StartOfRound.Instance.allPlayerScripts[0], victim = StartOfRound.Instance.allPlayerScripts[1];
            // reach is the unit direction from the Watcher to its hand. The local player stands
            // 2.5 units past the hand and the victim 2 units behind the Watcher, each one unit
            // low.
            Vector3 hand = watcher.hand.position, reach = (hand - watcher.transform.position).normalized;
            local.transform.position = hand + reach * 2.5f + Vector3.down;
            victim.transform.position = watcher.transform.position - reach * 2f + Vector3.down;
            Engine.Step(1f);
            victim.transform.position = hand + Vector3.down;
            Engine.Step(0.5f);
            Assert.True(victim.isPlayerDead);
            // Moving onto the hand kills the victim, whose body is then attached to the grab
            // point.
            Assert.Same(watcher.grabPoint, victim.deadBody.attachedTo);

            Engine.Step(4f);
            // Damage expected per slam from the local player's distance to the hand. At about 2.69
            // units, 8 - 5.39 rounds to 3, so the health lost must be a multiple of 3.
            int slam = Mathf.RoundToInt(8f - Vector3.Distance(hand, local.transform.position) * 2f);
            Assert.True(local.health < 100 && (100 - local.health) % slam == 0);
            // Waits up to 10 s for the vent to show again; after that every vent has a screech
            // source and the vent is no longer occupied.
            for (int i = 0; i < 100 && !vent.gameObject.activeSelf; i++) Engine.Step(0.1f);
            Assert.Equal(RoundManager.Instance.allEnemyVents.Length, Object.FindObjectsOfType<AudioSource>().Count(x => x.name == "Sound_WatcherScreech"));
            Assert.False(vent.occupied);
        }

        [Fact]
        public void HitsOnTheVentAngerItOrMakeItLeaveAndSometimesDropSub30()
        {
            Land();
            var watcher = SpawnWatcher();
            int angered = 0, left = 0;
            // Up to 80 seeds, stopping once both outcomes and a disk have been seen.
            for (int seed = 0; seed < 80 && (angered == 0 || left == 0 || !Object.FindObjectsOfType<FloppyDisk>().Any()); seed++)
            {
                var vent = HidingVent();
                Random.InitState(seed);
                // Each hit deals 1 damage from the local player under its own seed, so the outcome
                // varies from seed to seed.
                watcher.transform.Find("Vent").GetComponent<AICollisionDetection>().Hit(1, Vector3.forward, StartOfRound.Instance.localPlayerController);
                Engine.Step(0.1f);
                // An active vent object means the Watcher left; if the vent is still hidden, the
                // hit counts as angering it.
                _ = vent.gameObject.activeSelf ? left++ : angered++;
                // The 8 s step lets the Watcher settle before the next hit.
                Engine.Step(8f);
            }
            Assert.True(angered > 0 && left > 0);
            Assert.False(Logged("Watcher is dead!"));
            var disk = Object.FindObjectsOfType<FloppyDisk>().First();
            // The dropped disk must be a Sub-30 of the Watcher type.
            Assert.True(disk.name.StartsWith("Sub-30") && disk.type == DiskType.Watcher);
        }

        [Fact]
        public void WatcherMovesOnAfterAMinuteWithoutContact()
        {
            Land();
            SpawnWatcher();
            var first = HidingVent();
            Engine.Step(57f);
            Assert.Same(first, HidingVent());
            Engine.Step(3f);
            // The Watcher is still in its first vent at 57 s; by 60 s it has freed that vent and
            // hidden in another.
            Assert.True(first.gameObject.activeSelf && !first.occupied);
            Assert.NotNull(HidingVent());
        }

        // A probe spawned as a registered enemy, the given distance from player 0, who stands
        // right under a lamp.
        private static (ProbeAI, PlayerControllerB) ProbeFacingALitPlayer(float distance)
        {
            Game.Start();
            var enemy = new DiversityEnemy { name = "Seer", enemyMaxAmount = 1 };
            DiversityAIManager.RegisterEnemy(ProbePrefab(enemy));
            Land();
            DiversityAIManager.Instance.SpawnEnemy(enemy);
            var probe = Object.FindObjectOfType<ProbeAI>();
            var player = StartOfRound.Instance.allPlayerScripts[0];
            // One unit below the second powered light.
            player.transform.position = RoundManager.Instance.allPoweredLights[1].transform.position + Vector3.down;
            Face(probe, player, distance);
            return (probe, player);
        }

        private static void Face(DiversityAI ai, PlayerControllerB player, float distance)
        {
            // One unit above the player and distance units along z, turned to face the player.
            ai.transform.position = player.transform.position + new Vector3(0f, 1f, distance);
            ai.transform.LookAt(player.transform);
        }

        [Fact]
        public void SightSeesANearLitPlayerMoreOftenThanAFarOneAndNoneInTheDark()
        {
            var (probe, player) = ProbeFacingALitPlayer(2f);
            Assert.True(Sightings(probe, player) > 80);
            Face(probe, player, 25f);
            // Out of 100 samples, more than 80 sightings at 2 units and fewer than 40 at 25.
            Assert.True(Sightings(probe, player) < 40);

            Object.FindObjectOfType<BreakerBox>().SwitchBreaker(false);
            Engine.Step(0.5f);
            // With the breaker off, the player is never seen.
            Assert.Equal(0, Sightings(probe, player));
        }

        [Fact]
        public void AnAlertedEnemyChasesThePlayerItSawAndKeepsChasingWhileItSeesThem()
        {
            var (probe, player) = ProbeFacingALitPlayer(2f);
            probe.automaticAlert = true;
            Engine.Step(1f);
            Assert.True(probe.chasingPlayer);
            Assert.Same(player, probe.targetPlayer);
            // With the scan for players stopped, the chase goes on by its own sight checks.
            probe.lookForPlayers = false;
            probe.closestPlayer = null;
            Engine.Step(9f);
            Assert.True(probe.chasingPlayer);

            // One that walks the navmesh heads for the spot, then chases the player.
            (probe.chasingPlayer, probe.targetPlayer, probe.closestPlayer) = (false, null, player);
            // Added here because ProbePrefab builds the probe without an agent.
            probe.agent = probe.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
            probe.usesNavMesh = true;
            Engine.Step(0.5f);
            Assert.True(probe.chasingPlayer);
            Assert.Same(player, probe.targetPlayer);
        }

        private static int Sightings(DiversityAI ai, PlayerControllerB player)
        {
            int seen = 0;
            // 100 samples of closestPlayer, 0.1 s apart, about 10 s in all; the step is in the
            // loop's update, so the first sample is taken before any step.
            for (int i = 0; i < 100; i++, Engine.Step(0.1f)) seen += ai.closestPlayer == player ? 1 : 0;
            return seen;
        }
    }
}
