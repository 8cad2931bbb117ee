using System.Linq;
using DiversityRemastered.Misc;
using DiversityRemastered.Monsters;
using DiversityRemastered.Player;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace DiversityRemastered.Tests
{
    public class BrackenTests
    {
        /// <summary>
        /// The order is fixed: Game.Start, then clearing old state, then StartGame and one frame,
        /// and only then the bracken is spawned at the given point. The method returns that
        /// bracken's FlowermanAI.
        /// </summary>
        private static FlowermanAI StartRoundWithBracken(Vector3 position)
        {
            Game.Start();
            // The last test's round never ended, so its lights are still marked as flickering.
            DiversityManager.affectedLights.Clear();
            StartOfRound.Instance.StartGame();
            Engine.Frame();
            return RoundManager.Instance.SpawnEnemyGameObject(position, GameWorld.EnemyTypes["Flowerman"]).GetComponent<FlowermanAI>();
        }

        private static GameObject Spawn(string prefab, Vector3 position)
        {
            // Single throws if no registered prefab, or more than one, has exactly this name, so
            // each name passed in must be registered once.
            GameObject original = NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs.Select(p => p.Prefab).Single(p => p.name == prefab);
            GameObject spawned = Object.Instantiate(original, position, Quaternion.identity);
            // NetworkObject.Spawn throws unless NetworkManager.Singleton is listening as a server,
            // so this helper works only after a round has been started.
            spawned.GetComponent<NetworkObject>().Spawn();
            return spawned;
        }

        /// <summary>
        /// Index 0 is the player every test moves and checks; index 1 only operates the teleporter.
        /// </summary>
        private static PlayerControllerB Player => StartOfRound.Instance.allPlayerScripts[0];

        /// <summary>
        /// This is the parent of the bracken spawn point, and the tests search it for Hole, Poster,
        /// Rooms and BrackenV2.
        /// </summary>
        private static Transform Room => DiversityManager.brackenSpawn.parent;

        // The local player walks into the bracken inside the facility and is taken.
        private static Vector3 Kidnap()
        {
            // The bracken stands 20 units along x from FacilityOrigin. The player is marked inside
            // the factory and put on that spot, and the spot is returned so the break-out test can
            // check the player comes back to it.
            FlowermanAI bracken = StartRoundWithBracken(RoundManager.FacilityOrigin + new Vector3(20f, 0f, 0f));
            Vector3 taken = bracken.transform.position;
            Player.isInsideFactory = true;
            Player.transform.position = taken;
            Engine.Step(1f);
            return taken;
        }

        [Fact]
        public void LightsNearALivingBrackenFlickerOnceAndComeBack()
        {
            // With the bracken at FacilityOrigin, light 0 is expected in its range and light 1 out
            // of it, so after 1.5 s only light 0 is off.
            FlowermanAI bracken = StartRoundWithBracken(RoundManager.FacilityOrigin);
            Animator near = RoundManager.Instance.allPoweredLightsAnimators[0];
            Animator far = RoundManager.Instance.allPoweredLightsAnimators[1];
            Engine.Step(1.5f);
            Assert.False(near.GetBool("on"));
            Assert.True(far.GetBool("on"));
            bracken.KillEnemy();
            // After the kill and 125 s, light 0 must be on again and gone from affectedLights, so
            // the flicker leaves no light marked.
            Engine.Step(125f);
            Assert.True(near.GetBool("on"));
            Assert.DoesNotContain(near, DiversityManager.affectedLights);
        }

        [Fact]
        public void RadarBoostersInRangeSwitchOff()
        {
            StartRoundWithBracken(RoundManager.FacilityOrigin);
            // Boosters stand 5 and 40 units from a bracken at FacilityOrigin. Both are switched on
            // first, so a booster found off after half a second was switched off by the bracken.
            RadarBoosterItem near = Spawn("RadarBooster", RoundManager.FacilityOrigin + new Vector3(5f, 0f, 0f)).GetComponent<RadarBoosterItem>();
            RadarBoosterItem far = Spawn("RadarBooster", RoundManager.FacilityOrigin + new Vector3(40f, 0f, 0f)).GetComponent<RadarBoosterItem>();
            near.EnableRadarBooster(true);
            far.EnableRadarBooster(true);
            Engine.Step(0.5f);
            Assert.False(near.radarEnabled);
            Assert.True(far.radarEnabled);
        }

        [Fact]
        public void APlayerInRangeIsHauntedAndTheFlashlightDimsThenBrightens()
        {
            FlowermanAI bracken = StartRoundWithBracken(RoundManager.FacilityOrigin);
            // The flashlight is built by hand with only its bulb Light set, then grabbed, so the
            // test can read the bulb intensity directly.
            FlashlightItem flashlight = new GameObject("Flashlight").AddComponent<FlashlightItem>();
            flashlight.flashlightBulb = new GameObject("Bulb").AddComponent<Light>();
            Player.GrabObject(flashlight);
            PlayerRevamp revamp = Player.GetComponent<PlayerRevamp>();
            // At 6 units from the bracken, after 1.5 s, the player must be haunted and the bulb at
            // 100, compared to two decimal places.
            Player.transform.position = bracken.transform.position + new Vector3(6f, 0f, 0f);
            Engine.Step(1.5f);
            Assert.True(revamp.isHaunted);
            Assert.Equal(100f, flashlight.flashlightBulb.intensity, 2);

            // Far from the bracken the haunt must end, and the bulb must rise again to the exact
            // value checked below.
            Player.transform.position = new Vector3(0f, 0f, -30f);
            Engine.Step(1.5f);
            Assert.False(revamp.isHaunted);
            Assert.Equal(486.8536f, flashlight.flashlightBulb.intensity, 2);
        }

        [Fact]
        public void BreakersNextToABrackenAngerItUntilItScreamsCutsThePowerAndChases()
        {
            FlowermanAI bracken = StartRoundWithBracken(RoundManager.FacilityOrigin);
            BreakerBox box = Object.FindObjectOfType<BreakerBox>();
            BrakenRevamp revamp = bracken.GetComponent<BrakenRevamp>();
            // The player stands 2 units from the breaker box before any switching, and later must
            // be the bracken's target.
            Player.transform.position = box.transform.position + new Vector3(2f, 0f, 0f);
            Engine.Frame();
            // Each off-on pair must raise angerLevel by exactly one, from 1 up to
            // DiversityManager.angerMax. After the last pair the bracken must be in anger mode.
            for (int i = 1; i <= DiversityManager.angerMax; i++)
            {
                box.SwitchBreaker(false);
                box.SwitchBreaker(true);
                Assert.Equal(i, revamp.angerLevel);
            }
            Assert.True(bracken.isInAngerMode);
            Assert.Same(Player, bracken.targetPlayer);
            // After 2.5 s, some AudioSource must hold a clip whose name contains brakenScream, the
            // power must be off permanently, and every powered light must be off.
            Engine.Step(2.5f);
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip != null && a.clip.name.Contains("brakenScream"));
            Assert.True(RoundManager.Instance.powerOffPermanently);
            Assert.All(RoundManager.Instance.allPoweredLightsAnimators, a => Assert.False(a.GetBool("on")));
        }

        [Fact]
        public void ADeadBrackenFlickersNothingAndFarBreakersLeaveItCalm()
        {
            FlowermanAI bracken = StartRoundWithBracken(RoundManager.FacilityOrigin);
            // The bracken is killed before the breaker is touched. Light 0, which is in range in
            // the first test, must stay on, and angerLevel must stay 0.
            bracken.KillEnemy();
            BreakerBox box = Object.FindObjectOfType<BreakerBox>();
            box.SwitchBreaker(false);
            box.SwitchBreaker(true);
            Engine.Step(1.5f);
            Assert.True(RoundManager.Instance.allPoweredLightsAnimators[0].GetBool("on"));
            Assert.Equal(0, bracken.GetComponent<BrakenRevamp>().angerLevel);
        }

        [Fact]
        public void AKidnappedPlayerBreaksOutThroughTheDoorAfter25InteractsAndAHauntDarkensAgain()
        {
            Vector3 taken = Kidnap();
            PlayerRevamp revamp = Player.GetComponent<PlayerRevamp>();
            // Right after the kidnap the player must be alive, hidden from the map with MapDot
            // inactive, within 1 unit of brackenSpawn, and hearing the ambience.
            Assert.True(revamp.kidnapped);
            Assert.False(Player.isPlayerDead);
            Assert.False(Player.transform.Find("Misc/MapDot").gameObject.activeSelf);
            Assert.True(Vector3.Distance(Player.transform.position, DiversityManager.brackenSpawn.position) < 1f);
            Assert.True(DiversityManager.ambience.isPlaying);

            // Standing 1.5 units along z from the spawn point, the player must see the break-out
            // prompt with this exact text.
            Player.transform.position = DiversityManager.brackenSpawn.position + new Vector3(0f, 0f, 1.5f);
            Engine.Frame();
            Assert.True(DiversityManager.tipText.enabled);
            Assert.Equal("Break out! : [E]", DiversityManager.tipText.text);
            // Turned to a wall, the prompt and its bars go; turned back, they come again.
            GameObject wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Room") };
            wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.2f);
            wall.transform.SetParent(Room, false);
            wall.transform.position = Player.transform.position - new Vector3(0f, 0f, 1.5f);
            Player.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Engine.Frame();
            // The tip text, the holder bar and the click bar must all be off.
            Assert.False(DiversityManager.tipText.enabled || DiversityManager.holderBar.enabled || DiversityManager.clickBar.enabled);
            Player.transform.rotation = Quaternion.identity;
            Engine.Frame();
            Assert.True(DiversityManager.tipText.enabled);
            // After twenty-five presses, one per frame, the player must be free, within 0.5 units
            // of where it was taken, and shown on the map again.
            for (int i = 0; i < 25; i++)
            {
                Player.playerActions.Movement.Interact.Press();
                Engine.Frame();
            }
            Assert.False(revamp.kidnapped);
            Assert.True(Vector3.Distance(Player.transform.position, taken) < 0.5f);
            Assert.True(Player.transform.Find("Misc/MapDot").gameObject.activeSelf);

            // A haunt after the break-out darkens the screen again, once the kidnap's fade would be over.
            revamp.dressGirlHaunt = true;
            // The weight of DiversityManager.black is read after 10 s and must be above zero.
            Engine.Step(10f);
            Assert.True(DiversityManager.black.weight > 0f);
        }

        [Fact]
        public void WithTheRevampOffTheBrackenKills()
        {
            // The finally block turns the setting back on even when an assertion fails, so later
            // tests still run with the revamp enabled.
            Configuration.brakenRevamp.Value = false;
            try
            {
                Kidnap();
                // The same walk-in must now kill the player by strangulation instead of a kidnap.
                Assert.True(Player.isPlayerDead);
                Assert.Equal(CauseOfDeath.Strangulation, Player.causeOfDeath);
            }
            finally
            {
                Configuration.brakenRevamp.Value = true;
            }
        }

        [Fact]
        public void TheTeleporterWontBeamUpAKidnappedPlayer()
        {
            Kidnap();
            // The teleporter stands 30 units behind the origin and is operated by the second
            // player. After 4 s the kidnapped player must still be within 1 unit of brackenSpawn.
            GameObject teleporter = Spawn("Teleporter", new Vector3(0f, 0f, -30f));
            teleporter.GetComponentInChildren<InteractTrigger>().Interact(StartOfRound.Instance.allPlayerScripts[1].transform);
            Engine.Step(4f);
            Assert.True(Vector3.Distance(Player.transform.position, DiversityManager.brackenSpawn.position) < 1f);
        }

        [Fact]
        public void FallingIntoTheHoleKillsWithItsCause()
        {
            Kidnap();
            // One frame on the room's Hole child must kill the player with CauseOfDeath.Abandoned
            // and disable the ambience source.
            Player.transform.position = Room.Find("Hole").position;
            Engine.Frame();
            Assert.True(Player.isPlayerDead);
            Assert.Equal(CauseOfDeath.Abandoned, Player.causeOfDeath);
            Assert.False(DiversityManager.ambience.enabled);
        }

        [Fact]
        public void APosterIsInspectedAndReleasedByWalkingAway()
        {
            Kidnap();
            Transform poster = Room.Find("Poster");
            // Interacting must start an inspection that forces the look and disables the poster's
            // collider. Walking 5 units away must end the inspection and enable the collider
            // again.
            poster.GetComponent<InteractTrigger>().Interact(Player.transform);
            Engine.Frame();
            Assert.True(Player.IsInspectingItem);
            Assert.True(Player.GetComponent<PlayerRevamp>().forceLook);
            Assert.False(poster.GetComponent<MeshCollider>().enabled);
            Player.transform.position = poster.position + new Vector3(5f, 0f, 0f);
            Engine.Frame();
            Assert.False(Player.IsInspectingItem);
            Assert.True(poster.GetComponent<MeshCollider>().enabled);
        }

        [Fact]
        public void BrackenV2SwitchesOffTheRoomsItCrossesAndKillsAPlayerItTouches()
        {
            Kidnap();
            // These are the Animators of the children of Rooms in hierarchy order, and all of them
            // are lit first.
            Animator[] rooms = Room.Find("Rooms").Cast<Transform>().Select(x => x.GetComponent<Animator>()).ToArray();
            foreach (Animator room in rooms)
                room.SetBool("lights", true);
            // The player waits 4 units behind the room's origin and BrackenV2 starts moving. After
            // 2 s room 1 must be dark while room 0 is still lit, and after 2 s more room 0 must be
            // dark and the player dead.
            Player.transform.position = Room.position + new Vector3(0f, 0f, -4f);
            Room.GetComponentInChildren<BrackenV2>().move = true;
            Engine.Step(2f);
            Assert.False(rooms[1].GetBool("lights"));
            Assert.True(rooms[0].GetBool("lights"));
            Engine.Step(2f);
            Assert.False(rooms[0].GetBool("lights"));
            Assert.True(Player.isPlayerDead);
        }
    }
}
