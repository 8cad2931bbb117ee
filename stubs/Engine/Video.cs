// Stand-in for the Unity engine: video clips and the video player (playback timed by engine time, nothing shown)
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; private set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        public bool playOnAwake = true;
        public bool isLooping;

        // The clip was at `position` seconds at engine time `anchor`.
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private double position;
        [NonSerialized] private float anchor;

        public double time
        {
            get { return playing ? position + (Time.time - anchor) : position; }
        }

        public bool isPlaying
        {
            get
            {
                if (playing && !isLooping && (clip == null || time >= clip.length))
                {
                    playing = false;
                    position = 0;
                }
                return playing && isActiveAndEnabled;
            }
        }

        public bool isPaused
        {
            get { return paused; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled || clip == null || isPlaying)
            {
                return;
            }
            playing = true;
            paused = false;
            anchor = Time.time;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0;
        }

        // A player set to play on awake starts its clip once its object is active.
        private void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
