// Stand-in for the Unity engine: audio clips, sources, mixer groups and filters (playback timed by engine time, no sound)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every clip here reports 44100 samples per second, unlike a Unity clip, whose sample rate
    /// comes from its audio data.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public int frequency { get; } = 44100;

        // The clip's sound as the bundle gives it: levels spread evenly over its length, each held
        // for its share. A clip without them is silence.
        private float[] waveform;

        // The samples from offsetSamples on, wrapping past the clip's end to its start.
        public bool GetData(float[] data, int offsetSamples)
        {
            int total = Math.Max(1, (int)(length * frequency));
            for (int i = 0; i < data.Length; i++)
            {
                long sample = (offsetSamples + i) % total;
                data[i] = waveform == null || waveform.Length == 0 ? 0f : waveform[sample * waveform.Length / total];
            }
            // GetData reports success in every case in this stub, while Unity's GetData returns
            // false when a clip's data cannot be read.
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float spread;
        public float dopplerLevel = 1f;
        public float reverbZoneMix = 1f;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        private float pitchValue = 1f;

        // Playback: the clip position was `position` at engine time `anchor`; it moves at |pitch|.
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float position;
        [NonSerialized] private float anchor;
        [NonSerialized] private float oneShotEnd = -1f;

        /// <summary>
        /// Pitch can only be set in this stub, whereas Unity's AudioSource also lets it be read.
        /// </summary>
        public float pitch
        {
            set
            {
                position = Position();
                anchor = Time.time;
                pitchValue = value;
            }
        }

        public float time
        {
            get
            {
                Refresh();
                return Mathf.Max(0f, Position());
            }
            set
            {
                position = value;
                anchor = Time.time;
            }
        }

        /// <summary>
        /// timeSamples is read-only here, whereas Unity also lets it be set to seek within the
        /// clip.
        /// </summary>
        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                Refresh();
                return playing || Time.time < oneShotEnd;
            }
        }

        public void Play()
        {
            Refresh();
            if (paused)
            {
                // A paused source resumes where it was.
                paused = false;
                playing = true;
                anchor = Time.time;
                return;
            }
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            if (playing)
            {
                position = 0f;
            }
            playing = true;
            anchor = Time.time;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// This stub ignores volumeScale, while Unity scales the one-shot's loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            float rate = Mathf.Max(Mathf.Abs(pitchValue), 0.0001f);
            oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / rate);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            oneShotEnd = -1f;
        }

        public void Pause()
        {
            Refresh();
            if (playing)
            {
                position = Position();
                playing = false;
                paused = true;
            }
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private float Position()
        {
            return playing ? position + (Time.time - anchor) * Mathf.Abs(pitchValue) : position;
        }

        // Ends a played clip once its length has passed; a looping source wraps around instead.
        private void Refresh()
        {
            if (!playing || clip == null)
            {
                return;
            }
            float pos = Position();
            if (loop)
            {
                if (clip.length > 0f && pos >= clip.length)
                {
                    position = pos % clip.length;
                    anchor = Time.time;
                }
            }
            else if (pos >= clip.length)
            {
                playing = false;
                position = 0f;
            }
        }
    }

    /// <summary>
    /// Only Linear is declared here, with the value 0, so a new source's rolloffMode starts as
    /// Linear. Unity's enum also has Logarithmic, which is 0 and the default for a new source, and
    /// Custom.
    /// </summary>
    public enum AudioRolloffMode
    {
        Linear
    }

    public enum AudioReverbPreset
    {
        User = 27
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    public sealed class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset = AudioReverbPreset.User;
        public float dryLevel;
        public float room;
        public float roomHF;
        public float roomLF;
        public float decayTime = 1f;
        public float decayHFRatio = 0.5f;
        public float reflectionsLevel = -10000f;
        public float reflectionsDelay;
        public float reverbLevel;
        public float reverbDelay = 0.04f;
        public float hfReference = 5000f;
        public float lfReference = 250f;
        public float diffusion = 100f;
        public float density = 100f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        // Stand-in only: a mixer with one group per name, as the game's mixer asset holds them.
        public AudioMixer(string name, params string[] groupNames)
        {
            this.name = name;
            foreach (string groupName in groupNames)
            {
                groups.Add(new AudioMixerGroup { name = groupName });
            }
        }

        // Groups whose path ends with the given sub-path ("SFX" or "Master/SFX").
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in groups)
            {
                if (string.IsNullOrEmpty(subPath) || subPath == group.name || subPath.EndsWith("/" + group.name))
                {
                    found.Add(group);
                }
            }
            return found.ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
