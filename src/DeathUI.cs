/*
 * Fills in the death screen each time it opens: the killer text comes from the GUI manager's
 * KillerType and the title from the active scene's name. On the first Update after each opening,
 * it selects and highlights the restart button and moves the cursor onto it. RestartLevel resets
 * the signature bars, sets the game back to Gameplay, hides this screen and reloads the current
 * scene by its build index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DeathUI : MonoBehaviour
{
    [SerializeField]
    private GameObject restartBtnGO;

    [SerializeField]
    private GameObject kindGO;
    [SerializeField]
    private GameObject titleGO;

    private Text kindText;
    private Text titleText;
    private bool cursorPlaced = false;

    void Awake()
    {
        kindText = kindGO.GetComponent<Text>();
        titleText = titleGO.GetComponent<Text>();
    }

    void OnEnable()
    {
        // This is cleared on every opening, so the next Update places the cursor on the restart
        // button again.
        cursorPlaced = false;
        kindText.text = "Killed by " + AMonoBehaviourSingleton<GUIMgr>.Instance.KillerType;
        titleText.text = SceneManager.GetActiveScene().name;
    }

    void Update()
    {
        // This runs once per opening. The flag stops the selection from being forced on every
        // frame after that.
        if (!cursorPlaced)
        {
            AMonoBehaviourSingleton<GUIMgr>.Instance.GetEventSystem().SetSelectedGameObject(restartBtnGO);
            restartBtnGO.GetComponent<Button>().OnSelect(null);
            AMonoBehaviourSingleton<GUIMgr>.Instance.SetCursorPosition(restartBtnGO.transform.position, false);
            cursorPlaced = true;
        }
    }

    // Use this for initialization
    void Start()
    {
        transform.GetComponent<Canvas>().worldCamera = AMonoBehaviourSingleton<GUIMgr>.Instance.UICamera;
    }

    public void RestartLevel()
    {
        AMonoBehaviourSingleton<GUIMgr>.Instance.ResetSignatureBars();
        AMonoBehaviourSingleton<GameManager>.Instance.State = GameManager.GameState.Gameplay;
        gameObject.SetActive(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
