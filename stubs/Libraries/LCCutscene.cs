// Stand-in for the LCCutscene library: its plug-in and the cutscene manager whose state the stairs read.
using BepInEx;
using UnityEngine;

namespace LCCutscene
{
    [BepInPlugin("LCCutscene", "LCCutscene", "1.0.0")]
    public class CutscenePlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            gameObject.AddComponent<CutsceneManager>();
        }
    }

    public class CutsceneManager : MonoBehaviour
    {
        public static CutsceneManager Instance { get; private set; }

        public bool cutscenePlaying;

        private void Awake()
        {
            Instance = this;
        }
    }
}
