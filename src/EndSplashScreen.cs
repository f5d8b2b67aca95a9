using UnityEngine;
using UnityEngine.SceneManagement;

public class EndSplashScreen : MonoBehaviour {

	// Update is called once per frame
	void Update () {

        //if done with animation
	    if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Done"))
        {
            GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Animator>().SetTrigger("Splash");
            // Needs another scene after this one in the build order, or the index runs past the
            // last scene.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1); //load next scene
        }

	}
}
