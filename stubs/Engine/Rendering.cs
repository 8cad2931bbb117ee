// Stand-in for the Unity engine: lights, renderers, materials (values by name) and visual effects, nothing drawn
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        private Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, float> pair in source.floats)
            {
                floats[pair.Key] = pair.Value;
            }
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];

        // The mesh is not modelled: the renderer covers this box in its object's space.
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

        private bool isEnabled = true;
        [NonSerialized] private Material[] instances;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        // World-space box around the local box as the transform places it.
        public Bounds bounds
        {
            get
            {
                Vector3 min = localBounds.min;
                Vector3 max = localBounds.max;
                Vector3 first = transform.TransformPoint(min);
                var world = new Bounds(first, Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    Vector3 p = transform.TransformPoint(corner);
                    world.SetMinMax(Vector3.Min(world.min, p), Vector3.Max(world.max, p));
                }
                return world;
            }
        }

        // As Unity does, the first read gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (instances == null)
                {
                    instances = new Material[sharedMaterials.Length];
                    for (int i = 0; i < instances.Length; i++)
                    {
                        if (sharedMaterials[i] != null)
                        {
                            instances[i] = new Material(sharedMaterials[i]);
                            instances[i].name = sharedMaterials[i].name + " (Instance)";
                        }
                    }
                }
                return (Material[])instances.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public float playRate = 1f;

        // Particles are not simulated: an event only starts what would be drawn.
        public void SendEvent(string eventName)
        {
        }
    }
}
