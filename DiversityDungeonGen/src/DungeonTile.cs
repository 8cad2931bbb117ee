/*
 * Per-prefab data the generator reads: name, placement limits, bounds renderer and links.
 */
using UnityEngine;


namespace DiversityDungeonGen
{
    public class DungeonTile : MonoBehaviour
    {
        public string tileName;
        public float probability;
        public MeshRenderer meshRenderer;
        public TileLink[] tileLinks;
        public bool isMandatory, isLimited;
        public int maxAmount;
    }
}
