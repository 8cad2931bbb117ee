/*
 * Runs a ship-mounted floppy disk reader that takes a disk from the local player and plays it back
 * on every client. Use drops the held disk at the reader. Once nobody holds the disk, a server RPC
 * relays to a client RPC so InsertFloppy runs everywhere and sets insertedDisk. From there the
 * steps are chained through animator triggers and Invoke calls by method name: ReadFloppy,
 * FloppyRead, then PlayFloppy or PlayDataMissing, and finally UnloadFloppy. dataLoaded records
 * which disk types have played on this client, and disks that require data check it.
 */
using DiversityDungeonGen;
using DiversityRemastered;
using DiversityRemastered.Items;
using GameNetcodeStuff;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using static DiversityRemastered.DiversityManager;
using Random = UnityEngine.Random;
using UnityEngine.Video;
using System;

namespace DiversityRemastered.Misc
{
    public class FloppyReader : NetworkBehaviour
    {
        /// <summary>
        /// The disk currently in the slot, or null; most steps return early when it is null, and
        /// Update clears it when a player picks the disk back up.
        /// </summary>
        public FloppyDisk insertedDisk = null;
        public AudioSource speaker;
        public AudioClip[] diskReading;
        public AudioClip beep;
        public Animator animator;
        public Transform diskReaderPosition;
        public TextMeshProUGUI screenText;
        public Image textBox, floppy;
        public GameObject musicVideo, musicVideoTexture;
        public VideoPlayer videoPlayer;
        public GameObject audioVizualizer, topPopup;
        public MeshRenderer mesh;
        public InteractTrigger interactTrigger;
        /// <summary>
        /// Disk types already played on this client; PlayFloppy adds each type once, and FloppyRead
        /// checks it against every DiskType value.
        /// </summary>
        public List<DiskType> dataLoaded = new();


        private void Start()
        {
            // Runs before any disk is inserted, so CloseScreen returns early unless insertedDisk
            // was already assigned.
            CloseScreen();
            // Non-host clients ask for the reader's ship offsets so its placement matches the
            // owner's.
            if (!NetworkManager.Singleton.IsHost) RequestSyncPositionServerRpc();
        }

        private void Update()
        {
            // Forces the mesh visible every frame, overriding anything that disabled it.
            if (!mesh.enabled) mesh.enabled = true;
            // Only a local player holding a FloppyDisk can interact, and only while the slot is
            // empty.
            interactTrigger.interactable = StartOfRound.Instance.localPlayerController.currentlyHeldObjectServer is FloppyDisk && insertedDisk == null;
            if (insertedDisk != null)
            {
                // Keeps the inserted disk parented to the slot every frame.
                insertedDisk.parentObject = diskReaderPosition;
                // A player grabbing the disk empties the slot; UnloadFloppy is what makes it
                // grabbable again.
                if (insertedDisk.playerHeldBy != null) insertedDisk = null;
            }
        }

        public void Use(PlayerControllerB player)
        {
            if (player.currentlyHeldObjectServer is FloppyDisk)
            {
                FloppyDisk disk = player.currentlyHeldObjectServer as FloppyDisk;
                // Only the owning client drops the disk, onto the reader's parent network object
                // at the slot position.
                if (player.IsOwner) player.DiscardHeldObject(true, transform.parent.gameObject.GetComponent<NetworkObject>(), diskReaderPosition.position, true);
                // The RPC is sent only once the disk is no longer held, so a client where the drop
                // has not happened sends nothing.
                if (disk.playerHeldBy == null)
                {
                    InsertFloppyServerRpc(disk.NetworkObject);
                }
            }
        }
        /// <summary>
        /// Position sync is a round trip: any client asks the server, the server asks all clients,
        /// the owner answers through an owner-only server RPC, and the server broadcasts the
        /// owner's AutoParentToShip offsets.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void RequestSyncPositionServerRpc()
        {
            RequestSyncPositionClientRpc();
        }
        [ClientRpc]
        public void RequestSyncPositionClientRpc()
        {
            // SyncPositionServerRpc requires ownership, so only the owner may call it.
            if (IsOwner)
                SyncPositionServerRpc();
        }
        [ServerRpc]
        public void SyncPositionServerRpc()
        {
            AutoParentToShip ship = transform.parent.gameObject.GetComponent<AutoParentToShip>();
            SyncPositionClientRpc(ship.positionOffset, ship.rotationOffset);
        }
        [ClientRpc]
        public void SyncPositionClientRpc(Vector3 position, Vector3 rotation)
        {
            // The owner already has these offsets and skips the copy.
            if (!IsOwner)
            {
                AutoParentToShip ship = transform.parent.gameObject.GetComponent<AutoParentToShip>();
                ship.positionOffset = position;
                ship.rotationOffset = rotation;
            }
        }
        [ServerRpc(RequireOwnership = false)]
        public void InsertFloppyServerRpc(NetworkObjectReference nObj)
        {
            InsertFloppyClientRpc(nObj);
        }
        /// <summary>
        /// Runs on every client, so each one sets its own insertedDisk and starts its own load
        /// animation.
        /// </summary>
        [ClientRpc]
        public void InsertFloppyClientRpc(NetworkObjectReference nObj)
        {
            // If the disk object is not spawned on this client, the insert is dropped here and
            // logged.
            if (!nObj.TryGet(out NetworkObject disk, null))
            {
                Diversity.mls.LogError($"Error! Networkobject was not found on client");
                return;
            }
            InsertFloppy(disk.gameObject.GetComponent<FloppyDisk>());
        }

        public void InsertFloppy(FloppyDisk disk)
        {
            Diversity.mls.LogDebug("Inserting floppy disk!");
            // Locks the disk against pickup until UnloadFloppy.
            disk.grabbable = false;
            insertedDisk = disk;
            LoadFloppy();
        }
        public void LoadFloppy()
        {
            if (!insertedDisk) return;
            Diversity.mls.LogDebug("Loading floppy disk!");
            animator.SetTrigger("Load");
        }
        public void UnloadFloppy()
        {
            if (!insertedDisk) return;
            Diversity.mls.LogDebug("Unloading floppy disk!");
            insertedDisk.grabbable = true;
            animator.SetTrigger("Unload");
        }
        public void PlayDataMissing()
        {
            if (!insertedDisk) return;
            PlayNoise(beep);
            Diversity.mls.LogDebug("Error reading floppy disk!");
            ToggleText(true);
            SetText("Error. Missing data to properly read the disk.");
            SetColor(Color.red);
            OpenScreen();
            // The error stays up for 5 seconds, then the screen closes and the disk is ejected at
            // the same moment.
            Invoke("CloseScreen", 5f);
            Invoke("UnloadFloppy", 5f);
        }

        public void ReadFloppy()
        {
            if (!insertedDisk) return;
            AudioClip clip = diskReading[Random.Range(0, diskReading.Length)];
            PlayNoise(clip);
            // Schedules the read result a quarter second before the reading noise ends; for a 3 s
            // clip, FloppyRead runs at 2.75 s.
            Invoke("FloppyRead", clip.length - .25f);
        }
        public void FloppyRead()
        {
            if (!insertedDisk) return;
            Diversity.mls.LogDebug("Reading floppy disk!");
            if (insertedDisk.requiresData)
            {
                // A disk that requires data plays only once every other DiskType value is in
                // dataLoaded. Its own type is added when it plays.
                if (Enum.GetValues<DiskType>().All(x => x == insertedDisk.type || dataLoaded.Contains(x)))
                {
                    PlayFloppy();
                }
                else
                {
                    PlayDataMissing();
                }
            }
            else
            {
                PlayFloppy();
            }
        }
        public void PlayFloppy()
        {
            if (!insertedDisk) return;

            Diversity.mls.LogDebug("Playing floppy disk!");
            // The popup appears only the first time a type plays on this client, and only for 2.5
            // seconds.
            if (!dataLoaded.Contains(insertedDisk.type))
            {
                dataLoaded.Add(insertedDisk.type);
                EnableTopPopup();
                Invoke("DisableTopPopup", 2.5f);
            }
            ToggleText(false);
            SetColor(Color.green);
            // Soundtrack disks show the music video instead of an audio clip; every other type
            // plays insertedDisk.clip with the visualizer.
            SetScreen(insertedDisk.type == DiskType.Soundtrack);
            PlayAudio(insertedDisk.type != DiskType.Soundtrack);
        }
        void PlayAudio(bool hasClip = true)
        {
            if (hasClip)
            {
                speaker.clip = insertedDisk.clip;
                speaker.Play();
                // With displayError, the corruption message appears when the clip ends, and the
                // extra 5 seconds keep it visible; for a 10 s clip, the error shows at 10 s,
                // FinishedPlaying runs at 17 s and the disk ejects at 17.5 s.
                if (insertedDisk.displayError) Invoke("DisplayError", speaker.clip.length);
                Invoke("FinishedPlaying", speaker.clip.length + 2f + (insertedDisk.displayError ? 5f : 0f));
            }
            else PlayClip();
        }
        void PlayClip()
        {
            StartCoroutine(WaitForClip());
        }

        /// <summary>
        /// Waits for the video to start, then for it to stop or pause, then one more second before
        /// hiding the video and finishing.
        /// </summary>
        IEnumerator WaitForClip()
        {
            yield return new WaitUntil(() => videoPlayer.isPlaying);
            yield return new WaitUntil(() => !videoPlayer.isPlaying || videoPlayer.isPaused);
            yield return new WaitForSeconds(1f);
            musicVideo.SetActive(false);
            musicVideoTexture.SetActive(false);
            FinishedPlaying();
        }

        public void PlayNoise(AudioClip clip)
        {
            Diversity.mls.LogDebug($"Playing noise : {clip.name}");
            // PlayOneShot at half volume layers over speaker.clip without replacing it.
            speaker.PlayOneShot(clip, .5f);
        }
        public void DisplayError()
        {
            PlayNoise(beep);
            ToggleText(true);
            SetText("Data corrupted. Can't read the disk's content.");
            SetColor(Color.red);
        }
        public void FinishedPlaying()
        {
            Diversity.mls.LogDebug("Finished playing floppy disk!");
            CloseScreen();
            // Ejects half a second after the screen starts closing.
            Invoke("UnloadFloppy", .5f);
        }

        void SetScreen(bool soundtrack = false)
        {
            musicVideo.SetActive(soundtrack);
            musicVideoTexture.SetActive(soundtrack);
            OpenScreen();
        }
        void OpenScreen()
        {
            if (!insertedDisk) return;
            Diversity.mls.LogDebug("Turning on the screen!");
            animator.SetTrigger("On");
        }
        void CloseScreen()
        {
            if (!insertedDisk) return;
            Diversity.mls.LogDebug("Turning off the screen!");
            animator.SetTrigger("Off");
        }
        void ToggleText(bool on)
        {
            // The text and the audio visualizer are shown one at a time.
            audioVizualizer.SetActive(!on);
            screenText.enabled = on;
        }
        void SetText(string text)
        {
            screenText.text = text;
        }

        void EnableTopPopup()
        {
            Diversity.mls.LogDebug($"Turning on the top popup!");
            topPopup.SetActive(true);
        }
        void DisableTopPopup()
        {
            Diversity.mls.LogDebug($"Turning off the top popup!");
            topPopup.SetActive(false);
        }

        void SetColor(Color color)
        {
            // The same hue goes to three elements at different opacities: the text is fully
            // opaque, the text box is 0.04 and the floppy image is 0.02.
            color.a = 1f;
            screenText.color = color;
            color.a = .04f;
            textBox.color = color;
            color.a = .02f;
            floppy.color = color;
        }
    }
}
