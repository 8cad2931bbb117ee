// Stand-in for the GraphicsAPI custom post-processing library: its plug-in and the manager, initialized once it has started, that sets up a full-screen pass for each post process (nothing is drawn).
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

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

    public enum InjectionType
    {
        AfterPostProcess
    }

    public class PostProcess
    {
        public string Name;
        public Material Material;
        public InjectionType InjectionType;
        public bool Enabled = true;

        public PostProcess(string name, Material material)
        {
            Name = name;
            Material = material;
        }
    }

    public class CustomPostProcessingManager : MonoBehaviour
    {
        public static CustomPostProcessingManager Instance { get; private set; }

        public static bool Initialized { get; private set; }

        // The full-screen passes set up so far, by their post process's name.
        public readonly Dictionary<string, FullScreenCustomPass> passes = new Dictionary<string, FullScreenCustomPass>();

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            Initialized = true;
        }

        public FullScreenCustomPass AddPostProcess(PostProcess postProcess)
        {
            FullScreenCustomPass pass = new FullScreenCustomPass();
            pass.fullscreenPassMaterial = postProcess.Material;
            pass.enabled = postProcess.Enabled;
            passes[postProcess.Name] = pass;
            return pass;
        }
    }
}
