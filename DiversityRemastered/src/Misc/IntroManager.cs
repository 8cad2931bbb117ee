/*
 * Plays the intro: one second in it enables the sound effects, a second later it starts the
 * animator, and 36 seconds after that it loads MainMenu, about 38 seconds in all. hasLoaded is a
 * static flag set on Start.
 */
using System.Collections;
using DiversityRemastered.Misc;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DiversityRemastered.Misc;

public class IntroManager : MonoBehaviour
{
    public Animator animator;
    public static bool hasLoaded = false;
    public GameObject sfx;

    void Start()
    {
        hasLoaded = true;
        StartCoroutine(WaitASecBro());
    }

    public IEnumerator WaitASecBro()
    {
        yield return new WaitForSeconds(1f);
        sfx.SetActive(true);
        yield return new WaitForSeconds(1f);
        animator.enabled = true;
        Invoke(nameof(LoadMenu), 36f);
    }

    public void LoadMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
