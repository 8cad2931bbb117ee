/*
 * Tests for the floppy reader and its disks on the ship, all driven by the local player. Each test
 * calls Game.Start, spawns disks by name through DiversityManager.SpawnDisk, and puts them in the
 * reader with Insert. It then steps the engine by seconds and reads the reader's speaker, popup,
 * screen text and dataLoaded, plus the disk's grabbable flag. The timings follow one pattern: four
 * seconds after inserting, the disk is in place and playing, and once its clip or video length has
 * also passed, the disk can be taken back.
 */
using System;
using System.Linq;
using DiversityRemastered.Items;
using DiversityRemastered.Misc;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace DiversityRemastered.Tests
{
    public class FloppyTests
    {
        /// <summary>
        /// Read again on each use, so after Game.Start rebuilds the world it points at the new
        /// local player rather than one from an earlier test.
        /// </summary>
        private static PlayerControllerB Player => StartOfRound.Instance.localPlayerController;

        /// <summary>
        /// Single throws when there are zero readers or more than one, and
        /// TheReaderStandsOnTheShipOnce relies on that. The search runs on every access, so tests
        /// copy it into a local first.
        /// </summary>
        private static FloppyReader Reader => UnityEngine.Object.FindObjectsOfType<FloppyReader>().Single();

        // The local player takes the disk and uses the reader with it.
        private static void Insert(FloppyDisk disk)
        {
            Player.GrabObject(disk);
            Engine.Step(0.1f);
            Reader.interactTrigger.Interact(Player.transform);
        }

        /// <summary>
        /// For a name the bundle lacks, SpawnDisk returns null (see PluginStartTests). A misspelled
        /// name then fails later as a null reference, not here.
        /// </summary>
        private static FloppyDisk Disk(string name) => DiversityManager.SpawnDisk(name, Player.transform.position);

        [Fact]
        public void TheReaderStandsOnTheShipOnce()
        {
            Game.Start();
            // A second start must not add a second reader or a second unlockable entry. Reader's
            // Single and the Assert.Single below check both.
            Game.Start();
            Engine.Step(0.1f);

            FloppyReader reader = Reader;
            Transform ship = StartOfRound.Instance.elevatorTransform;
            Assert.Single(StartOfRound.Instance.unlockablesList.unlockables, x => x.unlockableName == "Floppy Reader");
            // The reader's grandparent must be the ship animator's transform. The position check
            // below is made on the reader's parent.
            Assert.Same(StartOfRound.Instance.shipAnimator.transform, reader.transform.parent.parent);
            // Compared with a fixed point in the elevator's local space, to within 0.01 units.
            Assert.True(Vector3.Distance(ship.TransformPoint(new Vector3(-1.27f, -0.032f, -5f)), reader.transform.parent.position) < 0.01f);
        }

        [Fact]
        public void ADiskIsReadPlayedAndGivenBack()
        {
            Game.Start();
            FloppyReader reader = Reader;
            FloppyDisk disk = Disk("Sub-30");
            Insert(disk);
            Assert.Same(disk, reader.insertedDisk);
            // Inserting takes the disk out of the player's hand and makes it ungrabbable while the
            // reader uses it.
            Assert.Null(Player.currentlyHeldObjectServer);
            Assert.False(disk.grabbable);

            // By four seconds the disk sits at diskReaderPosition and its clip plays on the
            // speaker. The popup is shown, and the disk's Watcher type is recorded in dataLoaded.
            Engine.Step(4f);
            Assert.True(Vector3.Distance(reader.diskReaderPosition.position, disk.transform.position) < 0.01f);
            Assert.Same(disk.clip, reader.speaker.clip);
            Assert.True(reader.speaker.isPlaying);
            Assert.True(reader.topPopup.activeSelf);
            Assert.Contains(DiskType.Watcher, reader.dataLoaded);
            // At seven seconds in all the popup is hidden again.
            Engine.Step(3f);
            Assert.False(reader.topPopup.activeSelf);

            // After a further clip length the disk is grabbable. The next test waits the same 7
            // seconds plus the clip length.
            Engine.Step(disk.clip.length);
            Assert.True(disk.grabbable);
            Player.GrabObject(disk);
            Engine.Step(0.1f);
            Assert.Same(disk, Player.currentlyHeldObjectServer);
            // Taking the disk back clears insertedDisk, and that is what lets the same disk go in
            // again below.
            Assert.Null(reader.insertedDisk);

            // The second play of the same type shows no popup.
            reader.interactTrigger.Interact(Player.transform);
            Engine.Step(4f);
            Assert.True(reader.speaker.isPlaying);
            Assert.False(reader.topPopup.activeSelf);
        }

        [Fact]
        public void ADiskTakenBackFromTheReaderFollowsTheHand()
        {
            Game.Start();
            FloppyDisk disk = Disk("Sub-30");
            Insert(disk);
            // Seven seconds plus the clip length is the point where the previous test finds the
            // disk grabbable.
            Engine.Step(7f + disk.clip.length);
            Player.GrabObject(disk);
            // Moving the player four units after the grab checks that the disk stays at
            // serverItemHolder instead of staying at the reader.
            Player.transform.position += new Vector3(4f, 0f, 0f);
            Engine.Step(0.5f);
            Assert.True(Vector3.Distance(Player.serverItemHolder.position, disk.transform.position) < 0.01f);
        }

        [Fact]
        public void TheSoundtrackDiskPlaysItsVideo()
        {
            Game.Start();
            FloppyReader reader = Reader;
            // This disk plays as a music video, so the speaker gets no clip.
            FloppyDisk disk = Disk("Never Stopping");
            Insert(disk);
            Engine.Step(4f);
            Assert.True(reader.musicVideo.activeSelf);
            Assert.True(reader.videoPlayer.isPlaying);
            Assert.Null(reader.speaker.clip);

            // videoPlayer.clip.length is a double in seconds, hence the cast. Two extra seconds
            // let the reader hide the video and free the disk.
            Engine.Step((float)reader.videoPlayer.clip.length + 2f);
            Assert.False(reader.musicVideo.activeSelf);
            Assert.True(disk.grabbable);
        }

        [Fact]
        public void ADiskThatNeedsDataIsRefusedUntilEveryOtherTypeHasPlayed()
        {
            Game.Start();
            FloppyReader reader = Reader;
            FloppyDisk disk = Disk("Sub-12");
            disk.requiresData = true;
            // Every type except Speaker and the disk's own is marked as loaded, so exactly one
            // required type is missing.
            reader.dataLoaded.AddRange(Enum.GetValues<DiskType>().Where(x => x != DiskType.Speaker && x != disk.type));
            Insert(disk);
            Engine.Step(4f);
            // Instead of playing, the reader shows a missing-data message, matched without regard
            // to case.
            Assert.Contains("Missing data", reader.screenText.text, StringComparison.OrdinalIgnoreCase);
            Assert.True(reader.screenText.enabled);
            Assert.Null(reader.speaker.clip);
            // The refused disk is grabbable again 9.5 seconds after insertion.
            Engine.Step(5.5f);
            Assert.True(disk.grabbable);

            // Adding Speaker fills the gap; the disk's own type was never needed. The same disk
            // now plays its clip and the screen text is hidden.
            reader.dataLoaded.Add(DiskType.Speaker);
            Player.GrabObject(disk);
            Engine.Step(0.1f);
            reader.interactTrigger.Interact(Player.transform);
            Engine.Step(4f);
            Assert.Same(disk.clip, reader.speaker.clip);
            Assert.False(reader.screenText.enabled);
        }

        [Fact]
        public void ADiskMarkedWithAnErrorShowsDataCorruptedAfterItsClip()
        {
            Game.Start();
            FloppyReader reader = Reader;
            FloppyDisk disk = Disk("Sub-100");
            disk.displayError = true;
            Insert(disk);
            // The corruption text appears once the four second start and the whole clip have
            // passed. The disk stays locked for another 7.5 seconds.
            Engine.Step(4f + disk.clip.length);
            Assert.StartsWith("Data corrupted", reader.screenText.text);
            Assert.True(reader.screenText.enabled);
            Assert.False(disk.grabbable);
            Engine.Step(7.5f);
            Assert.True(disk.grabbable);
        }

        [Fact]
        public void TheShipsResetClearsTheDisksAndPlacesNeverStopping()
        {
            Game.Start();
            Disk("Sub-12");
            Disk("Sub-30");
            // Two loose disks and one loaded data type are the state the reset must clear.
            Reader.dataLoaded.Add(DiskType.Eyes);

            StartOfRound.Instance.ResetShip();
            // One frame lets the reset's destroys and spawns take effect before the search below.
            Engine.Frame();

            // Single proves that both spawned disks are gone and that exactly one disk exists
            // afterwards.
            FloppyDisk disk = UnityEngine.Object.FindObjectsOfType<FloppyDisk>().Single();
            Assert.StartsWith("Never Stopping", disk.name);
            // The new disk must be in the ship room and spawned on the network, at a fixed
            // elevator-local spot within 0.01 units.
            Assert.True(disk.isInShipRoom && disk.NetworkObject.IsSpawned);
            Vector3 spot = StartOfRound.Instance.elevatorTransform.TransformPoint(new Vector3(8.4f, 1.162f, -5.35f));
            Assert.True(Vector3.Distance(spot, disk.transform.position) < 0.01f);
            Assert.Empty(Reader.dataLoaded);
        }

        [Fact]
        public void TheReaderTakesNoSecondDiskWhileOneIsIn()
        {
            Game.Start();
            FloppyReader reader = Reader;
            FloppyDisk first = Disk("Sub-30");
            Insert(first);
            FloppyDisk second = Disk("Sub-12");
            // The second insert is refused: the trigger is no longer interactable, the first disk
            // stays in, and the second stays in the player's hand.
            Insert(second);
            Assert.False(reader.interactTrigger.interactable);
            Assert.Same(first, reader.insertedDisk);
            Assert.Same(second, Player.currentlyHeldObjectServer);
        }

        [Fact]
        public void TheVisualizerFollowsTheClipsLoudness()
        {
            Game.Start();
            FloppyReader reader = Reader;
            // The visualizer's bar transforms; the test reads only their y scale.
            RectTransform[] bars = reader.audioVizualizer.GetComponent<AudioVizualizer>().audioVizualizer;
            FloppyDisk disk = Disk("Sub-30");
            Insert(disk);
            Engine.Step(5f);
            Assert.True(reader.speaker.isPlaying);
            // At five seconds the lowest bar is read. The assertions follow after the second step.
            float quiet = bars.Min(b => b.localScale.y);
            Engine.Step(15f);
            float loud = bars.Min(b => b.localScale.y);
            // At 5 seconds the lowest bar is 0.2. At 20 seconds the lowest and highest are both
            // 0.8, so every bar has the same height then, to three decimals.
            Assert.Equal(0.2f, quiet, 3);
            Assert.Equal(0.8f, bars.Max(b => b.localScale.y), 3);
            Assert.Equal(0.8f, loud, 3);

            Engine.Step(15f);
            Assert.False(reader.speaker.isPlaying);
            // At 35 seconds the clip has stopped and every bar rests at 0.03.
            Assert.All(bars, b => Assert.Equal(0.03f, b.localScale.y, 3));
        }
    }
}
