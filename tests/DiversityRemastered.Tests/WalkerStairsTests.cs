/*
 * Drives the Walker monster and the stairs it sends players to through whole simulated rounds.
 * Round starts a game and restores the three settings the tests change. Walker places both players
 * in room 0 and spawns the monster at the last inside AI node. Until advances frames until a
 * condition holds or a time limit runs out. The stairs tests send the local player in through
 * StartOfRoundRevamp and then change floors by placing the player under named teleporters. They
 * read floor, layout, ambience and effect state from the StairsManager in the scene, and they read
 * one private field through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using DiversityRemastered.Items;
using DiversityRemastered.Misc;
using DiversityRemastered.Monsters;
using DiversityRemastered.Player;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace DiversityRemastered.Tests
{
    public class WalkerStairsTests
    {
        /// <summary>
        /// Spot in room 0, offset from the facility origin; the tests build the players' other
        /// positions from it.
        /// </summary>
        private static readonly Vector3 Room0 = RoundManager.FacilityOrigin + new Vector3(-1f, 0f, -4f);

        /// <summary>
        /// Shortcut to the current StartOfRound.
        /// </summary>
        private static StartOfRound S => StartOfRound.Instance;

        /// <summary>
        /// Player script i from the round's player list.
        /// </summary>
        private static PlayerControllerB P(int i) => S.allPlayerScripts[i];

        /// <summary>
        /// PlayerRevamp component on player i, or null if the player has none.
        /// </summary>
        private static PlayerRevamp R(int i) => P(i).GetComponent<PlayerRevamp>();

        /// <summary>
        /// Advances one frame at a time, checking done before each frame, for at most seconds of
        /// simulated time. The final call to done lets a condition met on the last frame still
        /// pass; with seconds = 25, it runs at most 25 / Engine.FrameTime frames.
        /// </summary>
        private static bool Until(Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds && !done(); t += Engine.FrameTime)
                Engine.Frame();
            return done();
        }

        // A started round; the settings a test changes are set back after it.
        private static void Round(Action test)
        {
            Game.Start();
            S.StartGame();
            // Values are saved after Game.Start and restored in finally, so a failed assertion
            // doesn't carry them into later tests.
            float lurk = Configuration.walkerLurkTimeMultiplier.Value, length = Configuration.stairsLengthMultiplier.Value;
            int contacts = Configuration.walkerContactAmount.Value;
            try { test(); }
            finally { Configuration.walkerLurkTimeMultiplier.Value = lurk; Configuration.stairsLengthMultiplier.Value = length; Configuration.walkerContactAmount.Value = contacts; }
        }

        // Two players inside room 0, out of sight of room 1's node, and the Walker spawned from the
        // debug enemy list; it lurks 6 to 18 s.
        private static LongBoiAI Walker(float insanity0, float insanity1, Vector3 at0)
        {
            // Lurk time is cut to a tenth so the chase starts within the tests' time limits.
            Configuration.walkerLurkTimeMultiplier.Value = 0.1f;
            P(0).TeleportPlayer(at0);
            P(1).TeleportPlayer(Room0 + new Vector3(2f, 0f, 0f));
            // Both players are marked inside the facility so the Walker can choose either of them.
            P(0).isInsideFactory = P(1).isInsideFactory = true;
            P(0).insanityLevel = insanity0;
            P(1).insanityLevel = insanity1;
            // The Walker's EnemyType, found by name in the quick menu's all-enemies test level;
            // Single throws unless it appears exactly once.
            EnemyType type = Object.FindObjectOfType<QuickMenuManager>().testAllEnemiesLevel.Enemies.Single(x => x.enemyType.enemyName == "Walker").enemyType;
            return RoundManager.Instance.SpawnEnemyGameObject(RoundManager.Instance.insideAINodes.Last().transform.position, type).GetComponent<LongBoiAI>();
        }

        /// <summary>
        /// Reads the private contactAmount field through reflection; the cast fails if the field
        /// isn't an int.
        /// </summary>
        private static int Contacts(LongBoiAI w) => (int)typeof(LongBoiAI).GetField("contactAmount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);

        [Fact]
        public void HourlySpawnsPickTheWalkerOnlyWithItsSettingOn()
        {
            // Starts the game once if the setting doesn't exist yet, so that it can be assigned.
            if (Configuration.walker == null) Game.Start();
            foreach (bool on in new[] { false, true })
            {
                // The following Game.Start runs with the chosen value, and finally puts it back
                // right away; the round then shows whether the start took the value.
                Configuration.walker.Value = on;
                try { Game.Start(); }
                finally { Configuration.walker.Value = true; }
                S.StartGame();
                // Rarity 1 for the Walker and 0 for every other enemy, so any hourly spawn can
                // only be the Walker.
                S.currentLevel.Enemies.ForEach(x => x.rarity = x.enemyType.enemyName == "Walker" ? 1 : 0);
                // A Walker must appear within 60 s when the setting is on, and must not when it is
                // off.
                Assert.Equal(on, Until(() => Object.FindObjectOfType<LongBoiAI>() != null, 60f));
            }
        }

        [Fact]
        public void WalkerHauntsTheLeastInsaneLurksAndChasesFromOutOfSight() => Round(() =>
        {
            // Player 0 has insanity 20 and player 1 has 0, so player 1 is the least insane and
            // must be the one haunted.
            LongBoiAI w = Walker(20f, 0f, Room0);
            Engine.Step(0.5f);
            Assert.Same(P(1), w.hauntingPlayer);
            Assert.Equal(1, w.currentBehaviourStateIndex);
            // State 1 is lurking; within 25 s the Walker has to move to state 2, the chase.
            Assert.True(Until(() => w.currentBehaviourStateIndex == 2, 25f));
            for (int i = 0; i < 2; i++)
                Assert.True(Physics.Linecast(P(i).gameplayCamera.transform.position, w.transform.position, S.collidersAndRoomMaskAndDefault));
            Assert.Same(P(1), w.targetPlayer);
            float far = Vector3.Distance(w.transform.position, P(1).transform.position);
            Engine.Step(1f);
            // In one second the Walker must close more than two units on its target.
            Assert.True(Vector3.Distance(w.transform.position, P(1).transform.position) < far - 2f);

            // Back to lurking with nobody near any node, it finds no place out of sight and stays hidden.
            for (int i = 0; i < 2; i++)
                P(i).TeleportPlayer(Room0 + new Vector3(0f, 0f, -500f));
            w.SwitchToBehaviourServerRpc(1);
            // Forced back to state 1, it must stay there for the whole 25 s.
            Assert.False(Until(() => w.currentBehaviourStateIndex != 1, 25f));
        });

        [Fact]
        public void TouchWhileHauntingBlinksAddsInsanityAndCountsAContact() => Round(() =>
        {
            // Insanity 0 for player 0 and 20 for player 1, so the local player 0 is haunted.
            LongBoiAI w = Walker(0f, 20f, Room0);
            Assert.True(Until(() => w.currentBehaviourStateIndex == 2, 25f));
            Assert.False(DiversityManager.blinking);
            Assert.True(Until(() => w.currentBehaviourStateIndex == 1, 15f));
            // Blinking is off during the chase and on once the touch sends the Walker back to
            // lurking.
            Assert.True(DiversityManager.blinking);
            Assert.True(R(0).insaneMultiplier >= 0.1f);
            // The touch raised the insanity multiplier of player 0 and counted one contact.
            Assert.Equal(1, Contacts(w));
        });

        [Fact]
        public void AfterEnoughContactsTheAggressiveTouchSinksThePlayerIntoTheStairs() => Round(() =>
        {
            // With one contact allowed, the next touch after that contact is the aggressive one.
            Configuration.walkerContactAmount.Value = 1;
            LongBoiAI w = Walker(0f, 20f, Room0);
            Assert.True(Until(() => Contacts(w) == 1, 40f));
            // Room 0's door is bashed: the next hiding place is behind room 1's door.
            P(0).TeleportPlayer(Room0 + new Vector3(22f, 0f, 0f));
            P(1).TeleportPlayer(S.playerSpawnPosition.position);
            P(1).isInsideFactory = false;
            Assert.True(Until(() => w.currentBehaviourStateIndex == 3, 25f));
            // Entering state 3 resets the contact count to zero.
            Assert.Equal(0, Contacts(w));
            Assert.True(Until(() => R(0).sinkingFromWalker, 15f));
            // The Walker is the only thing sinking player 0.
            Assert.Equal(1, P(0).sourcesCausingSinking);
            Engine.Step(8.5f);
            Assert.False(R(0).inStairs);
            Engine.Step(1f);
            // Player 0 enters the stairs between 8.5 and 9.5 s after starting to sink, and lands
            // at the stairs' start position with the HUD hidden.
            Assert.True(R(0).inStairs);
            Assert.Equal(Object.FindObjectOfType<StairsManager>().startPosition.position, P(0).transform.position);
            Assert.True(HUDManager.Instance.hudHidden);
        });

        [Fact]
        public void TheWalkingWalkerPlaysFootstepsToTheHauntedPlayerWhoSeesIt() => Round(() =>
        {
            LongBoiAI w = Walker(0f, 20f, Room0);
            Assert.True(Until(() => w.currentBehaviourStateIndex == 2, 25f));
            Assert.True(Until(() =>
            {
                // Player 0 turns toward the Walker on every frame so that it stays in view until a
                // footstep sound object appears.
                P(0).transform.LookAt(w.transform);
                return DiversitySoundManager.Instance.current3Daudios.Any(x => x.name == "Sound_WalkerFootStep");
            }, 10f));
        });

        [Fact]
        public void WalkerBashesAClosedSteelDoorAndKillsThePlayerNextToIt() => Round(() =>
        {
            // Insanity 30 for player 0, who stands 9 units along x from the facility origin, near
            // room 0's doorway; player 1 is the one haunted.
            Walker(30f, 0f, RoundManager.FacilityOrigin + new Vector3(9f, 0f, 0f));
            // Room 0's steel door mesh; Find returns null if the hierarchy is laid out
            // differently.
            Transform door = RoundManager.Instance.levelRoot.transform.Find("Room (0)/Doorway/SteelDoor/DoorMesh");
            Assert.True(Until(() => P(0).isPlayerDead, 40f));
            Assert.Equal(CauseOfDeath.Bludgeoning, P(0).causeOfDeath);
            Assert.NotNull(door.GetComponent<Rigidbody>());
            // After the bash the door carries a Rigidbody, and its interact trigger can no longer
            // be used.
            Assert.False(door.Find("Cube").GetComponent<InteractTrigger>().interactable);
        });

        // The local player sent to the stairs, as the Walker's sinking does.
        private static StairsManager Stairs()
        {
            StartOfRoundRevamp.Instance.TeleportToStairsServerRpc(0);
            // The server RPC is sent for client 0, and the 0.1 s step lets the teleport take
            // effect.
            Engine.Step(0.1f);
            return Object.FindObjectOfType<StairsManager>();
        }

        // The player's feet one unit under the teleporter, so its body overlaps it.
        private static void Walk(StairsManager s, string teleporter)
        {
            P(0).TeleportPlayer(s.transform.Find("Teleporters/" + teleporter).position - Vector3.up);
            // A short step lets physics register the overlap with the teleporter.
            Engine.Step(0.06f);
        }

        /// <summary>
        /// A floor's fingerprint: the active layout's name plus whether the first blood anomaly,
        /// the first random object and the eyes are active. Two floors match only if all four
        /// match.
        /// </summary>
        private static string Layout(StairsManager s) => s.stairLayouts.Single(x => x.activeSelf).name + s.bloodAnomalies[0].activeSelf + s.randomObjects[0].activeSelf + s.eyes.activeSelf;

        /// <summary>
        /// Walks down count floors and joins their fingerprints in order.
        /// </summary>
        private static string Floors(StairsManager s, int count)
        {
            string floors = "";
            for (int i = 0; i < count; i++)
            {
                Walk(s, "Down");
                floors += Layout(s);
            }
            return floors;
        }

        [Fact]
        public void TeleportersChangeFloorDownAndUpAndFloorsRebuildTheSame() => Round(() =>
        {
            StairsManager s = Stairs();
            Walk(s, "Up");
            // Going up from the start gives floor 1; the eight walks down then bring it to 9.
            Assert.Equal(1, s.floor);
            string floors = Floors(s, 8);
            Assert.Equal(9, s.floor);
            // After each walk the player is back at the start height less the one-unit offset, so
            // the stairs loop in place.
            Assert.Equal(s.startPosition.position.y - 1f, P(0).transform.position.y, 3);
            string ninth = Layout(s);
            Walk(s, "Up");
            Assert.Equal(8, s.floor);
            Assert.True(s.goingUp);
            Walk(s, "Down");
            // Going up one floor and back down rebuilds floor 9 with the same fingerprint.
            Assert.Equal(ninth, Layout(s));
            // A fresh trip must give the same eight fingerprints in the same order.
            Assert.Equal(floors, Floors(Stairs(), 8));
        });

        [Fact]
        public void LayoutsOfConsecutiveFloorsAreWellMixed() => Round(() =>
        {
            StairsManager s = Stairs();
            string layouts = "";
            for (int i = 0; i < 40; i++)
            {
                Walk(s, "Down");
                // Keeps the first letter of each of 40 layout names; the test expects at least one
                // repeat of n and one of c.
                layouts += s.stairLayouts.Single(x => x.activeSelf).name[0];
            }
            Assert.Contains("nn", layouts);
            Assert.Contains("cc", layouts);
        });

        [Fact]
        public void AmbienceAndRednessFollowTheFloorThresholdsOfTheMultiplier() => Round(() =>
        {
            // Multiplier of 0.5; the thresholds asserted below apply to this value.
            Configuration.stairsLengthMultiplier.Value = 0.5f;
            StairsManager s = Stairs();
            int mid = 0, high = 0, red = 0;
            for (int floor = 2; floor <= 8; floor++)
            {
                Walk(s, "Down");
                // Each effect keeps the first floor where it turned on, since the zero check stops
                // later floors from overwriting it.
                if (mid == 0 && s.midAmbienceSource.isPlaying) mid = floor;
                if (high == 0 && s.highAmbienceSource.isPlaying) high = floor;
                if (red == 0 && P(0).isMovementHindered == 1) red = floor;
            }
            Assert.Equal(3, mid);
            Assert.InRange(high, 4, 5);
            // Mid ambience starts at floor 3, high ambience at 4 or 5, and hindered movement at 6
            // or 7.
            Assert.InRange(red, 6, 7);
            Engine.Step(2f);
            Material camera = DiversityManager.cameraFSPass.fullscreenPassMaterial;
            // After 2 s the _redness value on the full-screen pass material must be above 0.7.
            Assert.True(camera.GetFloat("_redness") > 0.7f);
            // Climbs until the player is below the floor where hindering began.
            while (s.floor >= red)
                Walk(s, "Up");
            Assert.Equal(0, P(0).isMovementHindered);
            Engine.Step(3f);
            // Back under that floor, hindering is cleared, and 3 s later _redness has dropped
            // below 0.1.
            Assert.True(camera.GetFloat("_redness") < 0.1f);
        });

        [Fact]
        public void EyesKillThePlayerWhoLooksAtThemForTenSeconds() => Round(() =>
        {
            // Longer stairs, with up to 100 floors tried until one shows the eyes.
            Configuration.stairsLengthMultiplier.Value = 2f;
            StairsManager s = Stairs();
            for (int i = 0; i < 100 && !s.eyes.activeSelf; i++)
                Walk(s, "Down");
            Assert.True(s.eyes.activeSelf);
            Engine.Step(9.5f);
            Assert.False(P(0).isPlayerDead);
            Assert.True(R(0).forceLook);
            Engine.Step(1f);
            // At 9.5 s the player is alive and forced to look; by 10.5 s the player is dead from
            // Abandoned.
            Assert.Equal(CauseOfDeath.Abandoned, P(0).causeOfDeath);
        });

        [Fact]
        public void ExitDoorOnTheLastFloorLeadsBackToAFacilityDoorWithEveryEffectGivenBack() => Round(() =>
        {
            StairsManager s = Stairs();
            // Facility ambience is switched off while the player is in the stairs.
            Assert.False(SoundManager.Instance.ambienceAudio.gameObject.activeSelf);
            // Moss grows floor by floor and is full on the last one.
            Material moss = s.meshes[0].materials[0];
            float last = 0f;
            // last is updated in the loop's step, after the assertion, so each floor's moss is
            // compared with the floor before it.
            for (int i = 0; i < 40 && !s.escapeDoor.activeSelf; i++, last = moss.GetFloat("_moss"))
            {
                Walk(s, "Down");
                Assert.True(moss.GetFloat("_moss") > last);
            }
            // Moss ends at 0.9, to three decimals, on the floor with the escape door.
            Assert.Equal(0.9f, last, 3);
            Assert.Equal(1, P(0).isMovementHindered);
            s.escapeDoor.GetComponent<InteractTrigger>().Interact(P(0).transform);
            Engine.Step(0.5f);
            Assert.False(R(0).inStairs);
            // The player leaves the stairs and stands one unit in front of some dungeon door, to
            // within 0.01.
            Assert.Contains(Object.FindObjectsOfType<DunGen.Door>(), d => Vector3.Distance(d.transform.position + d.transform.forward, P(0).transform.position) < 0.01f);
            // The remaining checks cover each effect being restored: ambience, HUD, helmet, camera
            // pass, movement and the Sprint action.
            Assert.True(SoundManager.Instance.ambienceAudio.gameObject.activeSelf && !HUDManager.Instance.hudHidden);
            Assert.True(P(0).localVisor.Find("ScavengerHelmet").gameObject.activeSelf);
            Assert.False(DiversityManager.cameraFSPass.enabled);
            Assert.Equal(0, P(0).isMovementHindered);
            Assert.True(IngamePlayerSettings.Instance.playerInput.actions.FindAction("Sprint", false).enabled);
        });

        [Fact]
        public void ASecondTripToTheStairsDespawnsTheFirstStairsHiddenDisk() => Round(() =>
        {
            FloppyDisk disk = Stairs().eyeDisk;
            Assert.False(disk.gameObject.activeSelf);
            Stairs();
            // Destroyed Unity objects test false, so the first trip's hidden disk must be gone
            // after the second trip.
            Assert.False(disk);
        });

        [Fact]
        public void ShipTeleporterWontBeamUpAPlayerInTheStairs() => Round(() =>
        {
            StairsManager s = Stairs();
            // Player 1 uses the ship teleporter; 4 s later player 0 must still be at the stairs'
            // start position.
            Object.FindObjectOfType<ShipTeleporter>().GetComponentInChildren<InteractTrigger>().Interact(P(1).transform);
            Engine.Step(4f);
            Assert.Equal(s.startPosition.position, P(0).transform.position);
        });
    }
}
