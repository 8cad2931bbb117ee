// Stand-in for the HDRP: volumes and full-screen custom passes, as values (nothing is rendered)
using System;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    [Serializable]
    public abstract class CustomPass
    {
        public bool enabled = true;
    }

    [Serializable]
    public class FullScreenCustomPass : CustomPass
    {
        public Material fullscreenPassMaterial;
    }
}
