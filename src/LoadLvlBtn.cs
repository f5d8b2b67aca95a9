/*
 * On click, disables the button and starts SwitchLevel. That coroutine fires the EnterGame trigger
 * on the main camera's Animator and waits one second. It then enables the button again, loads
 * sceneToLoad, sets Gameplay, stops the Intruder clip and loops clockwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

[RequireComponent(typeof(Button))]
public class LoadLvlBtn : MonoBehaviour
{
    [SerializeField]
    private string sceneToLoad;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            StartCoroutine(SwitchLevel());
            // A disabled Button ignores clicks, so no second switch can start during the
            // one-second wait.
            GetComponent<Button>().enabled = false;
        });
    }

    private IEnumerator SwitchLevel()
    {
        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Animator>().SetTrigger("EnterGame");
        yield return new WaitForSeconds(1f);
        GetComponent<Button>().enabled = true;
        SceneManager.LoadScene(sceneToLoad);
        AMonoBehaviourSingleton<GameManager>.Instance.State = GameManager.GameState.Gameplay;
        AMonoBehaviourSingleton<AudioService>.Instance.StopClip("Intruder");
        AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("clockwise", true);
    }
}
