// Stand-in for the host game: its managers (HUD, sound, network, quick menu, terminal, player settings)
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;

    public GameObject HUDContainer;
    public TextMeshProUGUI tipsPanelHeader;
    public TextMeshProUGUI tipsPanelBody;
    public Animator tipsPanelAnimator;
    public Animator playerScreenShakeAnimator;
    public bool hudHidden;
    // Tips shown with useSave are not shown again (the game keeps them in its save file).
    private readonly HashSet<string> savedTips = new HashSet<string>();

    private void Awake()
    {
        Instance = this;
    }

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        if (useSave && !savedTips.Add(prefsKey))
        {
            return;
        }
        tipsPanelHeader.text = headerText;
        tipsPanelBody.text = bodyText;
        tipsPanelAnimator.SetTrigger(isWarning ? "TriggerWarning" : "TriggerHint");
    }

    public void HideHUD(bool hide)
    {
        hudHidden = hide;
        HUDContainer.SetActive(!hide);
    }

    public void ShakeCamera(ScreenShakeType shakeType)
    {
        playerScreenShakeAnimator.SetTrigger(shakeType.ToString().ToLower() + "shake");
    }
}

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public AudioMixer diageticMixer;
    public AudioSource ambienceAudio;
    public AudioSource ambienceAudioNonDiagetic;

    private void Awake()
    {
        Instance = this;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;
    public bool gameHasStarted;

    private void Awake()
    {
        Instance = this;
    }

    // The game's network start: the manager stays across scene loads, beside the network manager.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        Debug.Log("Network manager ready with " + NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs.Count + " network prefabs");
    }
}

public class QuickMenuManager : MonoBehaviour
{
    public SelectableLevel testAllEnemiesLevel;
    public List<string> enemyDropdownOptions = new List<string>();

    private void Start()
    {
        Debug_SetEnemyDropdownOptions();
    }

    // The debug menu lists every enemy of the test level.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Debug_SetEnemyDropdownOptions()
    {
        enemyDropdownOptions = testAllEnemiesLevel.Enemies.Select(x => x.enemyType.enemyName).ToList();
    }
}

/// <summary>
/// The body is empty in this stub, while the game's Terminal runs the ship terminal's typed
/// commands and purchases; here it only gives the scene a networked object under that name.
/// </summary>
public class Terminal : NetworkBehaviour
{
}

public class IngamePlayerSettings : MonoBehaviour
{
    public static IngamePlayerSettings Instance;

    public PlayerInput playerInput;

    private void Awake()
    {
        Instance = this;
    }
}
