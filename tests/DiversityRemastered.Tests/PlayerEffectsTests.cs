/*
 * Tests for the local player's screen effects, insanity, the resets on death and at round end, and
 * the intro. Most tests start the game through Local and set flags on the player's PlayerRevamp or
 * on DiversityManager. They then step the engine and read the result from the named passes held by
 * CustomPostProcessingManager, from DiversityManager's volume weights, or from which player models
 * are active. StepUntil advances frame by frame up to a limit and then asserts, so a timeout fails
 * there. Static intensities raised by a test are set back to 0 in finally.
 */
using System;
using DiversityRemastered.Misc;
using DiversityRemastered.Player;
using GameNetcodeStuff;
using GraphicsAPI.CustomPostProcessing;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using Xunit;

namespace DiversityRemastered.Tests
{
    public class PlayerEffectsTests
    {
        /// <summary>
        /// Starts the game and returns the PlayerRevamp on the local player.
        /// </summary>
        private static PlayerRevamp Local()
        {
            Game.Start();
            return StartOfRound.Instance.localPlayerController.GetComponent<PlayerRevamp>();
        }

        // The effects are read from the passes that the post-processing library holds.
        private static FullScreenCustomPass Pass(string name) => CustomPostProcessingManager.Instance.passes[name];

        /// <summary>
        /// Reports whether the player at that index has its ScavengerModel child active. The tests
        /// read this as shown or hidden.
        /// </summary>
        private static bool Shown(int index)
        {
            return StartOfRound.Instance.allPlayerScripts[index].transform.Find("ScavengerModel").gameObject.activeSelf;
        }

        /// <summary>
        /// Checks done before each frame and stops once it holds or once max has been spent in
        /// FrameTime steps. The final assert fails the test if it never held.
        /// </summary>
        private static void StepUntil(Func<bool> done, float max)
        {
            for (float t = 0f; t < max && !done(); t += Engine.FrameTime)
                Engine.Frame();
            Assert.True(done());
        }

        [Fact]
        public void BlinkClosesThenOpensTheEyes()
        {
            PlayerRevamp revamp = Local();
            // Blink is a coroutine, so it runs on the revamp component.
            revamp.StartCoroutine(DiversityManager.Blink());

            // Once blinkingTime reaches 1, one more frame lets the Blink pass show _close at 1. By
            // then blinking is already false.
            StepUntil(() => DiversityManager.blinkingTime == 1f, 0.5f);
            Engine.Frame();
            Assert.Equal(1f, Pass("Blink").fullscreenPassMaterial.GetFloat("_close"));
            Assert.False(DiversityManager.blinking);

            // blinkingTime then falls back to 0, and a frame later closedIntensity and _close are
            // both 0.
            StepUntil(() => DiversityManager.blinkingTime == 0f, 0.5f);
            Engine.Frame();
            Assert.Equal(0f, DiversityManager.closedIntensity);
            Assert.Equal(0f, Pass("Blink").fullscreenPassMaterial.GetFloat("_close"));
        }

        [Fact]
        public void HudEffectsEaseTowardTheirTargets()
        {
            PlayerRevamp revamp = Local();
            Material camera = Pass("Camera").fullscreenPassMaterial;
            // Haunt, shake and static are all raised at once. The two static intensities are reset
            // in finally.
            revamp.dressGirlHaunt = true;
            DiversityManager.shakeIntensity = 1f;
            DiversityManager.staticIntensity = 1f;
            try
            {
                Engine.Step(0.5f);
                // After 0.5 seconds each value lies between its start and its target, so it eases
                // rather than jumps. _staticIntensity must be at least twice _staticAmount.
                Assert.InRange(DiversityManager.haunted.weight, 0.3f, 0.9f);
                Assert.InRange(camera.GetFloat("_magnetude"), 0.2f, 0.9f);
                Assert.InRange(camera.GetFloat("_staticIntensity"), camera.GetFloat("_staticAmount") * 2f, 2.5f);

                Engine.Step(10f);
                // After 10.5 seconds: haunted weight 1, _magnetude 1 and _staticIntensity 2.5,
                // each within 0.01.
                Assert.Equal(1f, DiversityManager.haunted.weight, 0.01f);
                Assert.Equal(1f, camera.GetFloat("_magnetude"), 0.01f);
                Assert.Equal(2.5f, camera.GetFloat("_staticIntensity"), 0.01f);
            }
            finally
            {
                DiversityManager.shakeIntensity = 0f;
                DiversityManager.staticIntensity = 0f;
            }
        }

        [Fact]
        public void SinkingDarkensTheScreenThroughTheBlackProfileAndTheSinkingPass()
        {
            PlayerRevamp revamp = Local();
            revamp.sinkingFromWalker = true;
            // After four seconds of sinking, the Sinking pass's _intensity is near 0.5. The black
            // volume, whose profile is named Black, is near 0.45.
            Engine.Step(4f);
            Assert.InRange(Pass("Sinking").fullscreenPassMaterial.GetFloat("_intensity"), 0.45f, 0.55f);
            Assert.InRange(DiversityManager.black.weight, 0.4f, 0.5f);
            Assert.Equal("Black", DiversityManager.black.sharedProfile.name);
        }

        [Fact]
        public void InsanePlayerHallucinatesThenComesBack()
        {
            PlayerRevamp revamp = Local();
            revamp.player.isInsideFactory = true;
            // Inside the factory at a multiplier of 1, insanity must start within 120 seconds. The
            // test waits until the blink is fully closed.
            revamp.insaneMultiplier = 1f;

            StepUntil(() => revamp.goingInsane && DiversityManager.blinkingTime == 1f, 120f);
            Engine.Frame();
            // With the eyes closed, Sound_Eerie plays and the Stain pass is on. Player 1's model
            // is hidden while player 0's is shown, and the walker door is active.
            Assert.Equal("Sound_Eerie", DiversitySoundManager.walkerEerie.name);
            Assert.True(DiversitySoundManager.walkerEerie.isPlaying);
            Assert.True(Pass("Stain").enabled);
            Assert.False(Shown(1));
            Assert.True(Shown(0));
            Assert.True(DiversityManager.walkerDoor.activeSelf);

            // Within six seconds it ends: player 1's model returns, the door and Stain turn off,
            // and walkerEerie reads false through Unity's object-to-bool conversion.
            StepUntil(() => !revamp.goingInsane, 6f);
            Assert.True(Shown(1));
            Assert.False(DiversityManager.walkerDoor.activeSelf);
            Assert.False(Pass("Stain").enabled);
            Assert.False(DiversitySoundManager.walkerEerie);
        }

        [Fact]
        public void MildInsanityOnlyInsideHasTheLowEerieAndNoDoor()
        {
            PlayerRevamp revamp = Local();
            revamp.insaneMultiplier = 0.6f;
            // Outside the factory, 0.6 brings no insanity in 120 seconds.
            Engine.Step(120f);
            Assert.False(revamp.goingInsane);

            revamp.player.isInsideFactory = true;
            revamp.insaneMultiplier = 0.45f;
            // Inside, even the lower 0.45 leads to insanity within 600 seconds.
            StepUntil(() => revamp.goingInsane && DiversityManager.blinkingTime == 1f, 600f);
            Engine.Frame();
            // This milder case plays Sound_LowEerie and still hides player 1, while the door is
            // missing or inactive.
            Assert.Equal("Sound_LowEerie", DiversitySoundManager.walkerEerie.name);
            Assert.False(Shown(1));
            Assert.True(DiversityManager.walkerDoor == null || !DiversityManager.walkerDoor.activeSelf);
        }

        [Fact]
        public void DeathResetsEveryEffect()
        {
            PlayerRevamp revamp = Local();
            revamp.inMaze = true;
            revamp.dressGirlHaunt = true;
            // After 0.5 seconds the maze and the haunt show up as maze audio, Stain and black
            // weight. The two toggles then switch players and effects off, so the asserts can see
            // death turn them back on.
            Engine.Step(0.5f);
            Assert.True(DiversityManager.mazeAudio.isPlaying && Pass("Stain").enabled);
            Assert.True(DiversityManager.black.weight > 0f);
            DiversityManager.TogglePlayers(false);
            DiversityManager.ToggleEffects(false);

            // The asserts follow with no step, so every reset must happen within this call.
            revamp.player.DamagePlayer(200, causeOfDeath: CauseOfDeath.Abandoned);

            Assert.False(revamp.inMaze || revamp.dressGirlHaunt);
            Assert.True(Shown(1));
            Assert.False(DiversityManager.mazeAudio.isPlaying);
            Assert.False(Pass("Stain").enabled);
            Assert.Equal(0f, DiversityManager.black.weight);
            Assert.Equal(0f, DiversityManager.hauntedIntensity);
            Assert.True(HUDManager.Instance.HUDContainer.activeSelf);
            Assert.True(revamp.player.localVisor.Find("ScavengerHelmet").gameObject.activeSelf);
        }

        [Fact]
        public void EndOfRoundResetsEveryPlayer()
        {
            Game.Start();
            StartOfRound.Instance.StartGame();
            Engine.Step(1f);
            // Every player is given kidnap flags, 0.8 insanity, one nearby sound and a hidden
            // radar dot. Then fullscreenPass2's intensity and dogsLinePLayed are set too.
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                PlayerRevamp revamp = player.GetComponent<PlayerRevamp>();
                revamp.kidnapped = true;
                revamp.kidnapSequence = true;
                revamp.insaneMultiplier = 0.8f;
                revamp.nearbySounds.Add(Vector3.one);
                revamp.ToggleRadarDot(false);
            }
            DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 1f);
            DiversityManager.dogsLinePLayed = true;

            // ShipLeave alone, with no step after it, must clear all of these.
            StartOfRound.Instance.ShipLeave();

            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                PlayerRevamp revamp = player.GetComponent<PlayerRevamp>();
                Assert.False(revamp.kidnapped || revamp.kidnapSequence);
                Assert.Equal(0f, revamp.insaneMultiplier);
                Assert.Empty(revamp.nearbySounds);
                Assert.True(player.mapRadarDotAnimator.gameObject.activeSelf);
            }
            Assert.Equal(0f, DiversityManager.fullscreenPass2.fullscreenPassMaterial.GetFloat("_intensity"));
            Assert.False(DiversityManager.dogsLinePLayed);
        }

        [Fact]
        public void IntroPlaysItsSoundThenAnimationThenLoadsTheMenu()
        {
            Engine.Reset();
            GameObject intro = new GameObject("IntroManager");
            // The intro is built inactive, with its SFX off and its animator disabled, then
            // switched on, so it starts from this frame.
            intro.SetActive(false);
            IntroManager manager = intro.AddComponent<IntroManager>();
            manager.sfx = new GameObject("SFX");
            manager.sfx.SetActive(false);
            manager.animator = new GameObject("Logo").AddComponent<Animator>();
            manager.animator.enabled = false;
            intro.SetActive(true);
            Engine.Frame();

            // At 1 second the sound is on but the animation is not. At 2 seconds the animation is
            // on. At 37.9 seconds no scene has loaded; at 38 seconds MainMenu is loaded and
            // hasLoaded is set.
            Engine.Step(1f);
            Assert.True(manager.sfx.activeSelf);
            Assert.False(manager.animator.enabled);
            Engine.Step(1f);
            Assert.True(manager.animator.enabled);
            Engine.Step(35.9f);
            Assert.Null(SceneManager.LastLoaded);
            Engine.Step(0.1f);
            Assert.Equal("MainMenu", SceneManager.LastLoaded);
            Assert.True(IntroManager.hasLoaded);
        }
    }
}
