/*
 * Any Pause or Run input stops the startup sound and loads the next scene by build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class SkipSplashScreen : MonoBehaviour
{
    void Update()
    {
        if (Input.GetAxis("Pause") != 0f || Input.GetAxis("Run") != 0f)
        {
            AMonoBehaviourSingleton<AudioService>.Instance.StopClip("Startup_sound");
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }
}
