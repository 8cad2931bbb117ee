// Stand-in for the GraphicsAPI custom post-processing library: its plug-in and the manager, initialized once it has started.
using BepInEx;
using UnityEngine;

namespace GraphicsAPI.CustomPostProcessing
{
    [BepInPlugin("GraphicsAPI.CustomPostProcessing", "CustomPostProcessing", "1.0.0")]
    public class CustomPostProcessingPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            gameObject.AddComponent<CustomPostProcessingManager>();
        }
    }

    public class CustomPostProcessingManager : MonoBehaviour
    {
        public static bool Initialized { get; private set; }

        private void Start()
        {
            Initialized = true;
        }
    }
}
