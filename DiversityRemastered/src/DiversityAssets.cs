/*
 * Holds the inspector-filled tables that map each sound type to one clip or to a set of clips, and
 * publishes the last awakened instance through a static field the sound manager reads.
 */
using System;
using UnityEngine;

namespace DiversityRemastered
{
    public class DiversityAssets : MonoBehaviour
    {
        public static DiversityAssets Instance;

        public SoundAudioClip[] soundAudioClipArray;
        public RandomSoundAudioClip[] randomSoundAudioClipArray;

        private void Awake()
        {
            Instance = this;
        }

        [Serializable]
        public class SoundAudioClip
        {
            public DiversitySoundManager.SoundType soundType;
            public AudioClip audioClip;
        }

        [Serializable]
        public class RandomSoundAudioClip
        {
            public DiversitySoundManager.SoundType soundType;
            public AudioClip[] audioClips;
        }
    }
}
