/*
 * Doorway point whose closed flag and optional wall the generator toggles.
 */
using UnityEngine;


namespace DiversityDungeonGen
{
    public class TileLink : MonoBehaviour
    {
        public GameObject wall;
        public bool closed = false;
    }
}
