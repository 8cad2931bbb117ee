/*
 * Keeps DiversityManager.radarBoosters in step with live radar boosters: the sibling
 * RadarBoosterItem is added on Start and removed on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DiversityRemastered.Items
{
    public class RadarBoosterItemRevamp : MonoBehaviour
    {
        private RadarBoosterItem item;

        void Start()
        {
            item = this.gameObject.GetComponent<RadarBoosterItem>();
            DiversityManager.radarBoosters.Add(item);
        }
        private void OnDestroy()
        {
            DiversityManager.radarBoosters.Remove(item);    
        }

    }
}
