/*
 * Tests for the revamped enemies and items: crawler and spider slowing on hit, the crawler revamp
 * switch, freeing a player from the centipede, the dress girl's walkie-talkie voice and chase,
 * blob pulling, and radar booster and dog tracking. Spawn places an enemy of a named type through
 * RoundManager, so each test calls Game.Start first. Tests that change Configuration values save
 * them beforehand and restore them in finally, even when an assert fails.
 */
using System.Linq;
using DiversityRemastered.Items;
using DiversityRemastered.Monsters;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace DiversityRemastered.Tests
{
    public class RevampTests
    {
        private static PlayerControllerB Player(int i) => StartOfRound.Instance.allPlayerScripts[i];

        /// <summary>
        /// Looks up the enemy type by name in GameWorld.EnemyTypes, spawns it at the given
        /// position, and returns its T component.
        /// </summary>
        private static T Spawn<T>(string name, Vector3 position) where T : EnemyAI
        {
            return RoundManager.Instance.SpawnEnemyGameObject(position, GameWorld.EnemyTypes[name]).GetComponent<T>();
        }

        [Fact]
        public void HitCrawlerSlowsThenEasesBackWithCooldown()
        {
            Game.Start();
            CrawlerAI crawler = Spawn<CrawlerAI>("Crawler", new Vector3(100f, 0f, 100f));
            // Hits from player 0, runs one frame, and returns the agent speed just afterwards.
            float Hit() { crawler.HitEnemy(0, Player(0)); Engine.Frame(); return crawler.agent.speed; }
            // Base speed 5 less the configured share. For example, a slow amount of 0.4 gives 5 ×
            // 0.6 = 3.
            float slowed = 5f * (1f - Configuration.crawlerSlowAmount.Value);
            Engine.Step(0.1f);

            // Trace: the first hit slows to slowed. 2.1 seconds later the speed is back to 5, and
            // a hit right then changes nothing. One second on, a hit slows again.
            Assert.Equal(slowed, Hit(), 3);
            Engine.Step(2.1f);
            Assert.Equal(5f, crawler.agent.speed, 3);
            Assert.Equal(5f, Hit(), 3);
            Engine.Step(1f);
            Assert.Equal(slowed, Hit(), 3);

            // Halfway through, the speed is halfway back; another crawler hit then starts its own slow.
            Engine.Step(1f);
            Assert.Equal((slowed + 5f) / 2f, crawler.agent.speed, 0.05);
            CrawlerAI other = Spawn<CrawlerAI>("Crawler", new Vector3(120f, 0f, 100f));
            Engine.Step(0.1f);
            other.HitEnemy(0, Player(0));
            Engine.Frame();
            Assert.Equal(slowed, other.agent.speed, 3);
        }

        [Fact]
        public void HitSpiderSlowsThenEasesBackWithCooldown()
        {
            Game.Start();
            SandSpiderAI spider = Spawn<SandSpiderAI>("SandSpider", new Vector3(100f, 0f, 100f));
            // Hit returns spiderSpeed, while the check for full recovery below reads agent.speed.
            float Hit() { spider.HitEnemy(0, Player(0)); Engine.Frame(); return spider.spiderSpeed; }
            // Base speed 4.25 less the configured share.
            float slowed = 4.25f * (1f - Configuration.spiderSlowAmount.Value);
            Engine.Step(0.1f);

            // The spider is back to 4.25 after 1.1 seconds and ignores a hit right then. Two
            // seconds on, a hit slows it again.
            Assert.Equal(slowed, Hit(), 3);
            Engine.Step(1.1f);
            Assert.Equal(4.25f, spider.agent.speed, 3);
            Assert.Equal(4.25f, Hit(), 3);
            Engine.Step(2f);
            Assert.Equal(slowed, Hit(), 3);

            // Halfway through, the speed is halfway back; another spider hit then starts its own slow.
            Engine.Step(0.5f);
            Assert.Equal((slowed + 4.25f) / 2f, spider.spiderSpeed, 0.05);
            SandSpiderAI other = Spawn<SandSpiderAI>("SandSpider", new Vector3(120f, 0f, 100f));
            Engine.Step(0.1f);
            other.HitEnemy(0, Player(0));
            Engine.Frame();
            Assert.Equal(slowed, other.spiderSpeed, 3);
        }

        [Fact]
        public void TurnedOffCrawlerRevampIsLeftOutOfThePrefab()
        {
            // Set before Game.Start and restored to true in finally, even when the assert fails.
            Configuration.crawlerRevamp.Value = false;
            try
            {
                Game.Start();
                Assert.Null(GameWorld.EnemyTypes["Crawler"].enemyPrefab.GetComponent<CrawlerRevamp>());
            }
            finally
            {
                Configuration.crawlerRevamp.Value = true;
            }
        }

        [Fact]
        public void ClungPlayerFreesThemselfWithClickAmountInteracts()
        {
            int clicks = Configuration.clickAmount.Value;
            float hurt = Configuration.hurtChance.Value;
            Configuration.clickAmount.Value = 3;
            // Three clicks and a 100 hurt chance make the outcome fixed.
            Configuration.hurtChance.Value = 100f;
            try
            {
                Game.Start();
                PlayerControllerB player = Player(0);
                // Spawned on the player. After 0.1 seconds the tip text offers to free the player
                // with E.
                CentipedeAI centipede = Spawn<CentipedeAI>("Centipede", player.transform.position);
                Engine.Step(0.1f);
                Assert.True(DiversityManager.tipText.enabled);
                Assert.Equal("Free from head : [E]", DiversityManager.tipText.text);

                // Three presses 0.04 seconds apart free the player, and the hurt leaves them at 85
                // health.
                for (int i = 0; i < 3; i++)
                {
                    player.playerActions.Movement.Interact.Press();
                    Engine.Step(0.04f);
                }
                Assert.Null(centipede.clingingToPlayer);
                Assert.Equal(85, player.health);
            }
            finally
            {
                Configuration.clickAmount.Value = clicks;
                Configuration.hurtChance.Value = hurt;
            }
        }

        [Fact]
        public void AnotherPlayerLookingAtTheCentipedeFreesTheClungPlayer()
        {
            Game.Start();
            CentipedeAI centipede = Spawn<CentipedeAI>("Centipede", Player(1).transform.position);
            Engine.Step(0.1f);
            // Player 0 is placed beside player 1 with a -90 turn. Pressing interact clickAmount
            // times from there frees player 1.
            Player(0).TeleportPlayer(Player(1).transform.position + new Vector3(2f, 0f, 0.45f), true, -90f);
            for (int i = 0; i < Configuration.clickAmount.Value; i++)
            {
                Player(0).playerActions.Movement.Interact.Press();
                Engine.Step(0.04f);
            }
            Assert.Null(centipede.clingingToPlayer);
        }

        [Fact]
        public void DressGirlTalksThroughSwitchedOnWalkieTalkies()
        {
            float frequency = Configuration.walkieTalkieFrequency.Value;
            // Lowered to 0.001 for this test and restored in finally.
            Configuration.walkieTalkieFrequency.Value = 0.001f;
            try
            {
                Game.Start();
                DressGirlAI girl = Spawn<DressGirlAI>("DressGirl", new Vector3(200f, 0f, 0f));
                girl.hauntingPlayer = Player(1);
                WalkieTalkie on = Walkie(true), off = Walkie(false);
                (Player(1).ItemSlots[0], Player(1).ItemSlots[1]) = (on, off);
                Engine.Step(0.5f);
                Assert.True(on.target.isPlaying);
                Assert.False(off.target.isPlaying);
            }
            finally
            {
                Configuration.walkieTalkieFrequency.Value = frequency;
            }
        }

        /// <summary>
        /// Builds a bare walkie whose target is a new AudioSource, with isBeingUsed standing as its
        /// on switch.
        /// </summary>
        private static WalkieTalkie Walkie(bool switchedOn)
        {
            var walkie = new GameObject("WalkieTalkie").AddComponent<WalkieTalkie>();
            (walkie.target, walkie.isBeingUsed) = (walkie.gameObject.AddComponent<AudioSource>(), switchedOn);
            return walkie;
        }

        [Fact]
        public void ChaseIsolatesThePlayerAndEndsWithOneDisk()
        {
            Game.Start();
            DressGirlAI girl = Spawn<DressGirlAI>("DressGirl", new Vector3(200f, 0f, 0f));
            girl.hauntingPlayer = Player(0);
            // The chase begins 1 second in and lasts 3 seconds. At 3 seconds the haunt is on, the
            // black weight is up, player 1 is hidden, and the heartbeat and voice intervals are
            // shortened.
            girl.timeBeforeChase = 1f;
            girl.chaseDuration = 3f;
            Engine.Step(3f);
            var revamp = Player(0).GetComponent<Player.PlayerRevamp>();
            GameObject model = Player(1).transform.Find("ScavengerModel").gameObject;
            Assert.True(revamp.dressGirlHaunt);
            Assert.True(DiversityManager.black.weight > 0f);
            Assert.False(model.activeSelf);
            Assert.True(revamp.heartBeatInterval < 1.5f && revamp.voicesInterval < 3f);

            // At 5 seconds the chase is over: black weight is 0, player 1 is shown, and the
            // heartbeat is back at 1.
            Engine.Step(2f);
            Assert.False(revamp.dressGirlHaunt);
            Assert.Equal(0f, DiversityManager.black.weight);
            Assert.True(model.activeSelf);
            Assert.Equal(1f, revamp.heartBeatInterval);
            // By 11 seconds exactly one Sub-100 disk exists.
            Engine.Step(6f);
            Assert.Single(Object.FindObjectsOfType<FloppyDisk>(), d => d.name.StartsWith("Sub-100"));
        }

        [Fact]
        public void ChaseThatKillsLeavesNoDisk()
        {
            Game.Start();
            // Spawned 3 units from player 0 with the chase at 0.5 seconds. The player is dead
            // within 3 seconds and no disk appears.
            DressGirlAI girl = Spawn<DressGirlAI>("DressGirl", Player(0).transform.position + new Vector3(0f, 0f, 3f));
            girl.hauntingPlayer = Player(0);
            girl.timeBeforeChase = 0.5f;
            Engine.Step(3f);
            Assert.True(Player(0).isPlayerDead);
            Assert.Empty(Object.FindObjectsOfType<FloppyDisk>());
        }

        [Fact]
        public void BlobPullsTouchedPropsUnlessAnotherBlobHoldsThem()
        {
            Game.Start();
            // The lone prop lies 1.5 from one blob. The shared prop lies 1.5 from each of two
            // blobs. The lone prop is pulled onto its blob's position, while the shared prop stays
            // put.
            GameObject alone = Prop(new Vector3(51.5f, 0.5f, 0f));
            GameObject shared = Prop(new Vector3(81.5f, 0.5f, 0f));
            Spawn<BlobAI>("Blob", new Vector3(50f, 0f, 0f));
            Spawn<BlobAI>("Blob", new Vector3(80f, 0f, 0f));
            Spawn<BlobAI>("Blob", new Vector3(83f, 0f, 0f));
            Engine.Step(0.2f);
            Assert.Equal(new Vector3(50f, 0f, 0f), alone.transform.position);
            Assert.Equal(new Vector3(81.5f, 0.5f, 0f), shared.transform.position);
        }

        private static GameObject Prop(Vector3 position)
        {
            // The PhysicsProp tag and a box collider make the object something the blobs can
            // touch.
            GameObject prop = new GameObject("Prop") { tag = "PhysicsProp" };
            prop.AddComponent<BoxCollider>().transform.position = position;
            return prop;
        }

        [Fact]
        public void RadarBoostersAreTrackedWhileTheyExist()
        {
            Game.Start();
            // Spawned from the prefab registered with the network manager. It is listed a frame
            // later and dropped a frame after it is destroyed.
            GameObject booster = Object.Instantiate(NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs.Single(p => p.Prefab.name == "RadarBooster").Prefab);
            booster.GetComponent<NetworkObject>().Spawn();
            RadarBoosterItem item = booster.GetComponent<RadarBoosterItem>();
            Engine.Frame();
            Assert.Contains(item, DiversityManager.radarBoosters);

            Object.Destroy(booster);
            Engine.Frame();
            Assert.DoesNotContain(item, DiversityManager.radarBoosters);
        }

        [Fact]
        public void DogIsAddedToCurrentDogsWhenItStarts()
        {
            Game.Start();
            // Within one frame of spawning, the dog is in currentDogs.
            MouthDogAI dog = Spawn<MouthDogAI>("MouthDog", new Vector3(0f, 0f, 100f));
            Engine.Frame();
            Assert.Contains(dog, DiversityManager.currentDogs);
        }
    }
}
