/*
 * Grows a dungeon from a start tile by attaching randomly chosen tile prefabs at open TileLink
 * points. Placements whose renderer bounds overlap another placed tile by more than one unit of
 * volume are rejected. The first instance becomes the singleton and holds the static
 * CurrentDungeon. GenerateDungeon runs GenerateDungeonRoutine either over frames as a Unity
 * coroutine or in one call through WaitCoroutine. Each pass visits every open link: a link outside
 * the size, height or depth limits is closed, and any other link goes through CreateRandomTile,
 * SelectTile, CanUseThisTile and ShouldThisTileStay. When no open links remain, CheckAllLinks
 * reopens coinciding link pairs.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DiversityLib;


namespace DiversityDungeonGen
{
    public class DiversityDungeonGen : MonoBehaviour
    {
        /// <summary>
        /// Inspector-assigned prefabs, merged with RegisteredTiles by Union wherever candidates are
        /// chosen, so a prefab in both lists counts once.
        /// </summary>
        public GameObject[] tiles;
        /// <summary>
        /// Placed tile objects, the first being the start tile, plus the limits passed to
        /// GenerateDungeon that SelectTile uses to compute its fill ratio.
        /// </summary>
        public class Dungeon
        {
            public List<GameObject> tiles = new List<GameObject>();
            public int size = 0, maxHeight = 0, maxDepth = 0;
        }


        public static DiversityDungeonGen Instance { get; private set; }
        /// <summary>
        /// True while the generation loop runs; it turns false once SpaceLeft reports no open
        /// links.
        /// </summary>
        public static bool generating { get; private set; }

        /// <summary>
        /// Later duplicates destroy only this component, not their GameObject.
        /// </summary>
        void Awake()
        {
            if(Instance == null)
            {
                Instance = this;
                // CurrentDungeon must exist before generation because DeleteCurrentDungeon,
                // SpaceLeft and SelectTile all read it.
                CurrentDungeon = new Dungeon();
                DontDestroyOnLoad(gameObject);                             
            }
            else
            {
                Destroy(this);
            }
        }

        public static List<GameObject> RegisteredTiles { get; private set; } = new List<GameObject>();
        public static Dungeon CurrentDungeon { get; private set; } = null;        

        public static void RegisterTile(GameObject tile)
        {
            // A null scene name marks a prefab asset rather than an object placed in a loaded
            // scene, so only assets that carry a DungeonTile are accepted. Registering the same
            // prefab twice adds it twice, but the Union calls in SelectTile and CreateRandomTile
            // drop the repeat.
            if(tile.scene.name == null)
            {
                if(tile.GetComponent<DungeonTile>())
                {
                    RegisteredTiles.Add(tile);
                    Debug.Log("tile '" + tile.GetComponent<DungeonTile>().tileName + "' has been registered!");
                }
                else
                {
                    Debug.Log(tile.name + " must be a Dungeon Tile!");
                }
            }
            else
            {
                Debug.Log(tile.name + " must not be an instance of a prefab!");
            }
        }

        /// <summary>
        /// With debug the dungeon builds over several frames with half-second pauses; otherwise it
        /// is finished when this call returns.
        /// </summary>
        public void GenerateDungeon(int seed, DungeonTile startTile, int size = 100, int maxHeight = 20, int maxDepth = 20,bool debug = false)
        {
            if (debug)
                StartCoroutine(GenerateDungeonRoutine(seed, startTile, size, maxHeight, maxDepth, true));
            else
                WaitCoroutine(GenerateDungeonRoutine(seed, startTile, size, maxHeight, maxDepth, false));
        }

        /// <summary>
        /// Drives an iterator to completion on the calling thread. Yielded IEnumerators, which
        /// include custom yield instructions such as WaitUntil, are drained recursively, and null
        /// yields are skipped.
        /// </summary>
        public static void WaitCoroutine(IEnumerator func)
        {
            while (func.MoveNext())
            {
                if (func.Current == null)
                    continue;

                IEnumerator enumerator;
                try
                {
                    enumerator = (IEnumerator)func.Current;
                }
                catch (System.InvalidCastException)
                {
                    // Any other non-IEnumerator yield, such as the final boxed 0 of
                    // GenerateDungeonRoutine, also lands here.
                    if (func.Current.GetType() == typeof(WaitForSeconds))
                        Debug.LogWarning("Skipped call to WaitForSeconds. Use WaitForSecondsRealtime instead.");
                    // Returning abandons the outer iterator as well, so nothing after this yield
                    // runs.
                    return;
                }
                WaitCoroutine(enumerator);
            }
        }

        /// <summary>
        /// Set just before CreateRandomTile and cleared by it or by ShouldThisTileStay, so the
        /// WaitUntil at the top of each pass waits for the current placement to finish.
        /// </summary>
        bool creatingTile = false;       
        IEnumerator GenerateDungeonRoutine(int seed, DungeonTile startTile, int size, int maxHeight, int maxDepth, bool debug)
        {
            // Destroys the previous tiles and replaces CurrentDungeon, so the start tile is the
            // first entry of a fresh list.
            DeleteCurrentDungeon();
            // Seeding UnityEngine.Random makes SelectTile's draws repeat for the same seed.
            Random.InitState(seed);
            generating = true;
            CurrentDungeon.tiles.Add(startTile.gameObject);

            CurrentDungeon.size = size;
            CurrentDungeon.maxHeight = maxHeight;
            CurrentDungeon.maxDepth = maxDepth;
            Debug.Log("GENERATING DUNGEON!");
            while (generating)
            {
                yield return new WaitUntil(() => !creatingTile);
                if (debug)
                    yield return new WaitForSeconds(0.5f);
                // Checked before the pass, so the pass still runs once more and the loop ends
                // afterwards.
                if (SpaceLeft() <= 0)
                    generating = false;
                if (!creatingTile)
                {
                    // ToList takes a snapshot because CreateRandomTile adds tiles to this list;
                    // tiles added now are visited on the next pass.
                    foreach (var tile in CurrentDungeon.tiles.ToList())
                    {
                        DungeonTile dTile = tile.GetComponent<DungeonTile>();
                        foreach (var link in tile.GetComponent<DungeonTile>().tileLinks.Where(x => x.closed == false))
                        {
                            // Limits are measured from the start tile. Example: with maxDepth 20,
                            // a link 25 units below the start gives -25 < -20 and is closed.
                            if (Vector3.Distance(link.transform.position, startTile.transform.position) > size ||
                                    link.transform.position.y - startTile.transform.position.y > maxHeight ||
                                    link.transform.position.y - startTile.transform.position.y < -maxDepth)
                            {

                                Debug.Log("Closing tile link!!!");
                                // Closing removes the link from SpaceLeft's count, which lets the
                                // loop reach zero.
                                link.closed = true;
                                if (link.wall)
                                    link.wall.SetActive(true);

                            }
                            else
                            {
                                creatingTile = true;
                                CreateRandomTile(link, dTile);
                            }
                        }
                    }
                }
               
            }

            if (!generating)
            {
                Debug.Log("FINISHED GENERATING DUNGEON!!! CLEANING UP!");
                CleanUp();

            }

            yield return 0;
        }
        
        private void CleanUp()
        {
            CheckAllLinks();          

        }

        /// <summary>
        /// Links of different tiles closer than 0.05 units mark two tiles meeting at one doorway,
        /// so both are reopened and their walls hidden. Each pair is met twice, which only repeats
        /// the same assignments.
        /// </summary>
        private void CheckAllLinks()
        {
            TileLink[] allLinks = GetAllLinks();
            foreach(var link in allLinks)
            {
                foreach (var tLink in allLinks.Where(x => x != link).ToArray())
                {
                    if (Vector3.Distance(tLink.transform.position, link.transform.position) < 0.05f)
                    {
                        Debug.Log("Opening walls of intersecting Links!");
                        link.closed = false;
                        if (link.wall)
                            link.wall.SetActive(false);
                        tLink.closed = false;
                        if (tLink.wall)
                            tLink.wall.SetActive(false);
                    }
                }
            }
            Debug.Log("FINISHED CLEANING UP THE DUNGEON!!!");
        }

        private TileLink[] GetAllLinks()
        {
            List<TileLink> links = new List<TileLink>();
            foreach(var tile in CurrentDungeon.tiles)
            {
                DungeonTile dTile = tile.GetComponent<DungeonTile>();
                foreach(var link in dTile.tileLinks)
                {
                    links.Add(link);
                }
            }
            return links.ToArray();
        }

        public void DeleteCurrentDungeon()
        {
            if (CurrentDungeon == null)
                return;
            Debug.Log("Deleting the dungeon!!!");
            foreach (var tile in CurrentDungeon.tiles.ToList())
            {                
                Destroy(tile);
            }
            CurrentDungeon = new Dungeon();
        }


        /// <summary>
        /// SelectTile may return null when the dungeon is past its size and the random draw
        /// declines; the link is then closed and walled. A new tile is spawned at the link's
        /// position and rotation.
        /// </summary>
        void CreateRandomTile(TileLink link, DungeonTile dTile)
        {                       
            Debug.Log("Creating a tile!!!");
            GameObject tileObject = SelectTile();
            if (tileObject != null)
            {
                Debug.Log("Is tiled closed??:" + link.closed);
                if (SpaceLeft() <= 0 || link.closed)
                {
                    return;
                }
                if (CanUseThisTile(tileObject))
                {
                    var tile = Instantiate(tileObject, link.transform.position, link.transform.rotation);
                    ShouldThisTileStay(tile, link, dTile);
                }
                else if (RegisteredTiles.Union(Instance.tiles.ToList()).Any(CanUseThisTile))
                {
                    CreateRandomTile(link,dTile);
                }
                else
                {
                    // No prefab is usable, so this link is treated like a null pick below.
                    tileObject = null;
                }
               
            }           
            if (tileObject == null)
            {
                link.closed = true;
                if (link.wall)
                    link.wall.SetActive(true);
                creatingTile = false;
            }
            
        }

        /// <summary>
        /// Checks the new tile against every placed tile except the one it grew from, which it
        /// borders by construction. The overlap box is built from the larger mins and smaller
        /// maxes. A rejected tile is destroyed and its link walled; a kept tile is added, and the
        /// link it filled is closed.
        /// </summary>
        void ShouldThisTileStay(GameObject tile, TileLink link, DungeonTile dTile)
        {
            bool intersecting = false;
            DungeonTile currentTile = tile.GetComponent<DungeonTile>();
            foreach (var otherTile in CurrentDungeon.tiles.Where(x => x != tile && x != dTile.gameObject))
            {
                Bounds A = tile.GetComponent<DungeonTile>().meshRenderer.bounds;
                Bounds B = otherTile.GetComponent<DungeonTile>().meshRenderer.bounds;
                if (A.Intersects(B))
                {
                    Bounds intersection = new Bounds();
                    intersection.SetMinMax(
                        Vector3.Max(A.min, B.min),
                        Vector3.Min(A.max, B.max));
                    // Only overlaps with a Volume above 1 count, which lets the tile's bounds
                    // touch or slightly overlap neighbours.
                    if(DiversityLib.DiversityLib.Volume(intersection.size) > 1)
                    {
                        intersecting = true;
                        break;                       
                    }
                }
            }
            if (intersecting) //Wenn intersecten --> lösch das neue game object
            {
                Debug.Log(currentTile.tileName + " Is intersecting and will be deleted!");
                Destroy(tile);
                link.closed = true;
                if (link.wall)
                    link.wall.SetActive(true);
            }
            else
            {
                Debug.Log("Tile is good. Keeping it for the dungeon.");
                CurrentDungeon.tiles.Add(tile);
                link.closed = true;
                // Closes the new tile's own link nearest the parent link, since that doorway is
                // already joined and must not count as open space.
                CloseNearbyLink(link, tile.GetComponent<DungeonTile>());
            }

            creatingTile = false;
        }

        void CloseNearbyLink(TileLink link, DungeonTile tile)
        {
            // Links 1000 or more units away are never picked.
            float smallestDistance = 1000f;
            TileLink closestLink = null;
            foreach (var otherLink in tile.tileLinks)
            {
                float dist = Vector3.Distance(link.transform.position, otherLink.transform.position);
                if (dist < smallestDistance)
                {
                    smallestDistance = dist;
                    closestLink = otherLink;
                }
            }
            if (closestLink != null)
            {
                closestLink.closed = true;
            }
        }
        /// <summary>
        /// Same nearest-link search as CloseNearbyLink, returning the link instead of closing it.
        /// </summary>
        TileLink ClosestLink(TileLink link, DungeonTile tile)
        {
            float smallestDistance = 1000f;
            TileLink closestLink = null;
            foreach(var otherLink in tile.tileLinks)
            {
                float dist = Vector3.Distance(link.transform.position, otherLink.transform.position);
                if (dist < smallestDistance)
                {
                    smallestDistance = dist;
                    closestLink = otherLink;
                }
            }

            return closestLink;
        }



        GameObject SelectTile()
        {            
            // Mandatory prefabs whose tileName is not yet in the dungeon.
            GameObject[] mandTiles = (RegisteredTiles.Union(Instance.tiles.ToList()).Where(x => x.GetComponent<DungeonTile>().isMandatory)).Where(x => !CurrentDungeon.tiles.Any(y => y.GetComponent<DungeonTile>().tileName == x.GetComponent<DungeonTile>().tileName)).ToArray();
            // Once open links are no more than the missing mandatory tiles, one of those is
            // forced. Example: 2 missing and SpaceLeft 2 gives a random pick of the two.
            if (SpaceLeft() <= mandTiles.Length && mandTiles.Length > 0)
            {                
                return mandTiles[Random.Range(0, mandTiles.Length)];
            }
            else
            {                
                // Example: size 100, maxHeight 20, maxDepth 20 gives a divisor of 4000. With 200
                // tiles the ratio is 0.05, so a tile is picked only when the draw exceeds 0.2. Up
                // to size tiles, a tile is always picked.
                float dunRatio = (float)AmountOfTiles() / (CurrentDungeon.size * (CurrentDungeon.maxHeight + CurrentDungeon.maxDepth));
                Debug.Log("Does the dungeon have enough space: " + (AmountOfTiles() <= CurrentDungeon.size));
                if (AmountOfTiles() <= CurrentDungeon.size || Random.value > 0.15f + dunRatio)
                    return (RegisteredTiles.Union(Instance.tiles.ToList()).ToList())[Random.Range(0, (RegisteredTiles.Union(Instance.tiles.ToList())).ToList().Count)];
                else
                {
                    Debug.Log("Not Generating This Tile!");
                    return null;
                }
            }
        }
        bool CanUseThisTile(GameObject tile)
        {
            // False only for a limited tile whose name already appears maxAmount or more times.
            // Example: maxAmount 2 with two placed gives false.
            return !(CurrentDungeon.tiles.Where(x => x.GetComponent<DungeonTile>().tileName == tile.GetComponent<DungeonTile>().tileName).ToArray().Length >= tile.GetComponent<DungeonTile>().maxAmount && tile.GetComponent<DungeonTile>().isLimited) || !tile.GetComponent<DungeonTile>().isLimited;
        }
        int SpaceLeft()
        {            
            // Sums the open links over all placed tiles; an empty dungeon gives 0.
            int amount = 0;
            Debug.Log(CurrentDungeon.tiles.Count);
            if (CurrentDungeon.tiles.Count > 0)
            {
                foreach (var tileObject in CurrentDungeon.tiles)
                {
                    DungeonTile tile = tileObject.GetComponent<DungeonTile>();
                    if (tile)
                    {
                        amount += tile.tileLinks.Where(x => x.closed == false).Count();
                    }
                    else
                    {
                        Debug.LogError("Something happened when trying to look for space left while generating a dungeon!");
                    }
                }
                return amount;

            }
            else return 0;
        }

        int AmountOfTiles()
        {
            return CurrentDungeon.tiles.Count;
        }
      
    }       
}
