/*
 * Computes the volume of a box by multiplying its three size components.
 */
using UnityEngine;


namespace DiversityLib
{
    public static class DiversityLib
    {
        public static float Volume(Vector3 size)
        {
            return size.x * size.y * size.z;
        }
    }
}
