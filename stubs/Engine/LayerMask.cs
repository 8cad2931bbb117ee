// Stand-in for the Unity engine: LayerMask, with one fixed table of the layer names in use
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] names = new string[32];

        static LayerMask()
        {
            // Only these seven names resolve; any other, even one a project defines, gives -1 and
            // adds no bit in GetMask.
            names[0] = "Default";
            names[3] = "Player";
            names[8] = "Room";
            names[11] = "Colliders";
            names[19] = "Enemies";
            names[25] = "Terrain";
            names[28] = "Railing";
        }

        private int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { m_Mask = intVal };
        }

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(names, layerName);
        }


        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
