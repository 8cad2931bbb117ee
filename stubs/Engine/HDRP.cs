// Stand-in for the HDRP: volumes with their profiles and full-screen custom passes, as values (nothing is rendered)
using System;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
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
