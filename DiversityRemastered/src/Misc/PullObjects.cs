/*
 * Each instance registers itself in DiversityManager.currentBlobs and every frame snaps its props
 * to its own position. A prop listed by more than one registered instance stays where it is, since
 * each of them finds it in another's list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DiversityRemastered.Misc
{

    public class PullObjects : MonoBehaviour
    {
        public List<GameObject> props = new();

        private void Start()
        {
            DiversityManager.currentBlobs.Add(this);
        }

        private void Update()
        {
            // ToList iterates over copies, so the lists can change during the loop.
            foreach (GameObject item in props.ToList())
            {
                bool contains = false;
                foreach (var item2 in DiversityManager.currentBlobs.ToList())
                {
                    if (item2 != this)
                    {
                        if (item2.props.Contains(item))
                        {
                            contains = true;
                        }
                    }
                }
                if (!contains)
                {
                    item.transform.position = transform.position;
                }
            }
        }
    }
}
