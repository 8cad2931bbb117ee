/*
 * Tests for the maze generator and for the walker door that leads into it. Most tests build tiles
 * in code with Tile and give Gen.Instance.tiles asset copies made by Engine.MakeAsset. Generate is
 * then called with a seed, a start tile and limits for size, height and depth. The results are
 * read from Gen.CurrentDungeon.tiles and from each link's closed flag and wall. The registry tests
 * clear the static Gen.RegisteredTiles in finally, even when an assert fails. The last three tests
 * enter the maze through EnterMaze and check the player's position, the sound, the blink, the
 * damage over time and the door out.
 */
using System.Linq;
using DiversityDungeonGen;
using DiversityRemastered.Player;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;
using Gen = DiversityDungeonGen.DiversityDungeonGen;

namespace DiversityRemastered.Tests
{
    public class MazeTests
    {
        // A tile: a 10 x 3 x 10 floor ahead of its origin, a link with a hidden wall at each point.
        private static DungeonTile Tile(string name, params Vector3[] links)
        {
            GameObject go = new GameObject(name);
            DungeonTile tile = go.AddComponent<DungeonTile>();
            tile.tileName = name;
            tile.meshRenderer = new GameObject("Floor").AddComponent<MeshRenderer>();
            tile.meshRenderer.transform.SetParent(go.transform, false);
            // The bounds run from the tile's origin 10 units forward on z, 3 up, and 5 to each
            // side on x. A start link at z = 20 therefore leaves room for a 10-deep tile placed
            // with its origin there.
            tile.meshRenderer.localBounds = new Bounds(new Vector3(0f, 1.5f, 5f), new Vector3(10f, 3f, 10f));
            tile.tileLinks = links.Select(p =>
            {
                TileLink link = new GameObject("Link").AddComponent<TileLink>();
                link.transform.SetParent(go.transform, false);
                link.transform.localPosition = p;
                (link.wall = new GameObject("Wall")).SetActive(false);
                return link;
            }).ToArray();
            return tile;
        }

        /// <summary>
        /// Height and depth default to 20, so most tests limit by size only. The result pairs each
        /// tile's name with its world position, so two runs can be compared as values.
        /// </summary>
        private static string[] Generate(int seed, DungeonTile start, int size, int height = 20, int depth = 20)
        {
            Gen.Instance.GenerateDungeon(seed, start, size, height, depth);
            return Gen.CurrentDungeon.tiles.Select(t => t.name + t.transform.position).ToArray();
        }

        [Fact]
        public void BuildsTheSameDungeonFromTheSameSeedWithTheRegisteredTiles()
        {
            Game.Start();
            // SetupGame's bundle tiles, registered instead.
            foreach (GameObject tile in Gen.Instance.tiles)
                Gen.RegisterTile(tile);
            Gen.Instance.tiles = new GameObject[0];
            var start = ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/maze/Start.prefab");
            try
            {
                // A fresh start instance for each run, both with seed 7 and size 40. The two
                // name-and-position lists must match exactly, hold more than five tiles, and
                // include an Exit.
                string[] first = Generate(7, Object.Instantiate(start).GetComponent<DungeonTile>(), 40);
                string[] second = Generate(7, Object.Instantiate(start).GetComponent<DungeonTile>(), 40);

                Assert.True(first.Length > 5);
                Assert.Equal(first, second);
                Assert.Contains(first, t => t.StartsWith("Exit"));
            }
            finally
            {
                Gen.RegisteredTiles.Clear();
            }
        }

        [Fact]
        public void ClosesLinksPastTheSizeHeightAndDepthLimits()
        {
            Game.Start();
            // Start links sit at the origin, 30 ahead, 3 up and 3 down. With size 25 and height
            // and depth 2, every link after the first lies past a limit and must be closed with
            // its wall on, while the first stays unwalled.
            DungeonTile start = Tile("Start", Vector3.zero, new Vector3(0f, 0f, 30f), new Vector3(0f, 3f, 0f), new Vector3(0f, -3f, 0f));
            Generate(1, start, 25, 2, 2);

            Assert.All(start.tileLinks.Skip(1), l => Assert.True(l.closed && l.wall.activeSelf));
            Assert.False(start.tileLinks[0].wall.activeSelf);
        }

        [Fact]
        public void DropsATileThatOverlapsAnother()
        {
            Game.Start();
            // Block has one link at its origin. Start has two links one unit apart at z = 20, so a
            // Block placed at the first covers the second. Only one Block is kept: two tiles in
            // all, and the second link is walled.
            Gen.Instance.tiles = new[] { Engine.MakeAsset(Tile("Block", Vector3.zero).gameObject) };
            DungeonTile start = Tile("Start", new Vector3(0f, 0f, 20f), new Vector3(1f, 0f, 20f));
            Generate(1, start, 40);

            Assert.Equal(2, Gen.CurrentDungeon.tiles.Count);
            Assert.True(start.tileLinks[1].closed && start.tileLinks[1].wall.activeSelf);
        }

        [Fact]
        public void RespectsMaxAmount()
        {
            Game.Start();
            // Cross has links at its origin, 10 ahead, and 5 to each side at its middle, and at
            // most two copies are allowed. Cap has one link and is not limited. Start's six links,
            // 30 units apart, offer far more openings than two crosses, yet only two appear.
            DungeonTile cross = Tile("Cross", Vector3.zero, new Vector3(0f, 0f, 10f), new Vector3(5f, 0f, 5f), new Vector3(-5f, 0f, 5f));
            cross.isLimited = true;
            cross.maxAmount = 2;
            Gen.Instance.tiles = new[] { Engine.MakeAsset(cross.gameObject), Engine.MakeAsset(Tile("Cap", Vector3.zero).gameObject) };
            DungeonTile start = Tile("Start", Enumerable.Range(0, 6).Select(i => new Vector3(30f * i, 0f, 20f)).ToArray());
            Generate(3, start, 400);

            Assert.Equal(2, Gen.CurrentDungeon.tiles.Count(t => t.name.StartsWith("Cross")));

            // With every tile at its maximum, the links left are walled off.
            DungeonTile hall = Tile("Hall", Vector3.zero, new Vector3(0f, 0f, 10f));
            hall.isLimited = true;
            hall.maxAmount = 1;
            Gen.Instance.tiles = new[] { Engine.MakeAsset(hall.gameObject) };
            // Two start links. The Hall, capped at one, fills one of them, and the other has no
            // tile left to take.
            start = Tile("Start", new Vector3(0f, 0f, 20f), new Vector3(30f, 0f, 20f));
            Generate(1, start, 400);

            // Start comes first, then the placed copy, named with the (Clone) suffix that Unity's
            // Instantiate adds.
            Assert.Equal(new[] { "Start", "Hall(Clone)" }, Gen.CurrentDungeon.tiles.Select(t => t.name));
            Assert.True(start.tileLinks[1].closed && start.tileLinks[1].wall.activeSelf);
        }

        [Fact]
        public void OpensWallsBetweenLinksThatMeet()
        {
            Game.Start();
            Gen.Instance.tiles = new[] { Engine.MakeAsset(Tile("Hall", Vector3.zero, new Vector3(0f, 0f, 10f)).gameObject) };
            // The second link lies past the size limit and is walled, until the hall reaches it.
            DungeonTile start = Tile("Start", new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 40f));
            Generate(1, start, 35);

            Assert.False(start.tileLinks[1].closed || start.tileLinks[1].wall.activeSelf);
            Assert.Equal(3, Gen.CurrentDungeon.tiles.Count);
        }

        [Fact]
        public void MandatoryTileTakesTheLastOpenLink()
        {
            Game.Start();
            DungeonTile end = Tile("End", Vector3.zero);
            end.isMandatory = true;
            // A Hall is offered as well, but start's only link must go to the mandatory End.
            Gen.Instance.tiles = new[] { Engine.MakeAsset(Tile("Hall", Vector3.zero, new Vector3(0f, 0f, 10f)).gameObject), Engine.MakeAsset(end.gameObject) };
            // One open link left: the mandatory tile (the maze's exit) goes there, not a random one.
            Generate(1, Tile("Start", new Vector3(0f, 0f, 20f)), 100);

            Assert.Equal(new[] { "Start", "End(Clone)" }, Gen.CurrentDungeon.tiles.Select(t => t.name));

            // Two mandatory tiles for the last two links: each is placed once.
            DungeonTile other = Tile("Other", Vector3.zero);
            other.isMandatory = true;
            Gen.Instance.tiles = new[] { Engine.MakeAsset(end.gameObject), Engine.MakeAsset(other.gameObject) };
            Generate(1, Tile("Start", new Vector3(0f, 0f, 20f), new Vector3(30f, 0f, 20f)), 100);

            // Sorted by name, because the test does not fix which link gets which mandatory tile.
            Assert.Equal(new[] { "End(Clone)", "Other(Clone)" }, Gen.CurrentDungeon.tiles.Skip(1).Select(t => t.name).OrderBy(x => x));
        }

        [Fact]
        public void RegisterTileRefusesATileWithoutDungeonTileOrASceneInstance()
        {
            Game.Start();
            try
            {
                Gen.RegisterTile(Engine.MakeAsset(new GameObject("Plain")));
                Gen.RegisterTile(Tile("Live", Vector3.zero).gameObject);
                // Neither an object without DungeonTile nor a tile still living in the scene gets
                // registered. Only the asset copy on the next line counts.
                Assert.Empty(Gen.RegisteredTiles);
                Gen.RegisterTile(Engine.MakeAsset(Tile("Asset", Vector3.zero).gameObject));
                Assert.Single(Gen.RegisteredTiles);
            }
            finally
            {
                Gen.RegisteredTiles.Clear();
            }
        }

        /// <summary>
        /// Starts the game, records where the local player stands, shows the walker door and uses
        /// it. Returns the player, its PlayerRevamp, and the entry point that the way out must
        /// restore.
        /// </summary>
        private static (PlayerControllerB, PlayerRevamp, Vector3) EnterMaze()
        {
            Game.Start();
            PlayerControllerB player = StartOfRound.Instance.localPlayerController;
            Vector3 entered = player.transform.position;
            DiversityManager.ToggleWalkerDoor(true);
            DiversityManager.walkerDoor.GetComponent<InteractTrigger>().Interact(player.transform);
            return (player, player.GetComponent<PlayerRevamp>(), entered);
        }

        [Fact]
        public void WalkerDoorTakesThePlayerIntoTheMazeWithItsSoundAndABlink()
        {
            var (player, revamp, _) = EnterMaze();

            Assert.True(revamp.inMaze);
            // The player lands exactly on the start tile's StartPoint child.
            Assert.Equal(DiversityManager.startTile.transform.Find("StartPoint").position, player.transform.position);
            Assert.True(DiversityManager.mazeAudio.isPlaying);
            Assert.True(DiversityManager.blinking);
            // Two seconds later the blink has ended.
            Engine.Step(2f);
            Assert.False(DiversityManager.blinking);
        }

        [Fact]
        public void MazeHurtsFiveAndAddsInsanityEveryMinute()
        {
            var (player, revamp, _) = EnterMaze();
            int health = player.health;

            // Nothing happens at 59 seconds. By 61 seconds five health is lost and
            // insaneMultiplier is 0.1. By 121 seconds ten health is lost in all.
            Engine.Step(59f);
            Assert.Equal(health, player.health);
            Engine.Step(2f);
            Assert.Equal(health - 5, player.health);
            Assert.Equal(0.1f, revamp.insaneMultiplier, 3);
            Engine.Step(60f);
            Assert.Equal(health - 10, player.health);
        }

        [Fact]
        public void DoorOutBringsThePlayerBackToWhereTheyEntered()
        {
            var (player, revamp, entered) = EnterMaze();
            Engine.Step(1f);
            // A second after entering, the first tile named Exit holds an InteractTrigger in its
            // children. Using it ends the maze, puts the player back exactly at the recorded spot,
            // and stops the maze sound.
            GameObject exit = Gen.CurrentDungeon.tiles.First(t => t.name.StartsWith("Exit"));
            exit.GetComponentInChildren<InteractTrigger>().Interact(player.transform);

            Assert.False(revamp.inMaze);
            Assert.Equal(entered, player.transform.position);
            Assert.False(DiversityManager.mazeAudio.isPlaying);
        }
    }
}
