/*
 * Drives a row of UI bars from the loudness of the clip playing on audioSource. Every updateStep
 * seconds it averages the absolute value of sampleDataLength samples read at the current playback
 * position. Each frame it then sets every bar to that level, bar i after a delay of i *
 * updateStep, so the level ripples along the row.
 */
using UnityEngine;

namespace DiversityRemastered.Misc
{
    public class AudioVizualizer : MonoBehaviour
    {
        public float updateStep = 0.1f;
        public int sampleDataLength = 1024;
        private float currentUpdateTime = 0f;

        public AudioSource audioSource;
        private float clipLoudness;
        private float[] clipSampleData;

        public RectTransform[] audioVizualizer;

        void Awake()
        {
            clipSampleData = new float[sampleDataLength];
        }

        void Update()
        {
            currentUpdateTime += Time.deltaTime;

            if (currentUpdateTime >= updateStep)
            {
                currentUpdateTime = 0f;
                // The read starts at timeSamples, so it reflects what is audible now. With no
                // clip, the buffer keeps its previous samples.
                if (audioSource.clip) audioSource.clip.GetData(clipSampleData, audioSource.timeSamples);
                clipLoudness = 0f;
                foreach (var sample in clipSampleData)
                {
                    clipLoudness += Mathf.Abs(sample);
                }

                clipLoudness /= sampleDataLength;
            }

            for (int i = 0; i < audioVizualizer.Length; i++)
            {
                // Loudness is scaled by 10 and clamped to 0.03..1. For example, an average of 0.05
                // gives a bar height of 0.5.
                StartCoroutine(SetSize(audioVizualizer[i], Mathf.Clamp(clipLoudness * 10f, 0.03f, 1f), i * updateStep));
            }
        }

        System.Collections.IEnumerator SetSize(RectTransform bar, float size, float time)
        {
            // Playback state is captured before the delay, so a bar collapses to 0.03 if the
            // source was stopped when the coroutine started.
            bool playing = audioSource.isPlaying;
            yield return new WaitForSeconds(time);

            Vector3 scale = bar.localScale;
            if (playing) scale.y = size;
            else scale.y = 0.03f;
            bar.localScale = scale;
        }
    }
}
