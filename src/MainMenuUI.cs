/*
 * Wires the main menu buttons and handles its navigation input. At start, the canvas is bound to
 * the UIDisplayCamera and each button gets a click handler that plays the click sound. The levels,
 * options and quit buttons toggle their menus through the GUI manager, and the credits button
 * displays the credits object. Each frame, the first leftward input after the menu opens selects
 * the levels button. Cancel, outside the Quit state, returns the selection to the GUI manager's
 * LastSelectedGO.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuUI : MonoBehaviour
{
    [SerializeField]
    private GameObject levelsBtnGO;
    [SerializeField]
    private GameObject optionsBtnGO;
    [SerializeField]
    private GameObject creditsBtnGO;
    [SerializeField]
    private GameObject confirmQuitBtnGO;

    [SerializeField]
    private GameObject credits;

    private bool cursorMoved = false;

    // Use this for initialization
    void Start()
    {
        transform.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("UIDisplayCamera").GetComponent<Camera>();

        Button levelsBtn = levelsBtnGO.GetComponent<Button>();
        levelsBtn.onClick.AddListener(() =>
        {
            AMonoBehaviourSingleton<GUIMgr>.Instance.InverseDisplayState(EMenuType.Level);
            AMonoBehaviourSingleton<AudioService>.Instance.PlayOnClickSound();
        });

        Button optionsBtn = optionsBtnGO.GetComponent<Button>();
        optionsBtn.onClick.AddListener(() =>
        {
            AMonoBehaviourSingleton<GUIMgr>.Instance.InverseDisplayState(EMenuType.Options);
            // Gives the options button its selected look again after the toggle.
            optionsBtn.OnSelect(null);
            AMonoBehaviourSingleton<AudioService>.Instance.PlayOnClickSound();
        });

        Button creditsBtn = creditsBtnGO.GetComponent<Button>();
        creditsBtn.onClick.AddListener(() =>
        {
            AMonoBehaviourSingleton<GUIMgr>.Instance.DisplaySomeGUIElement(credits);
            AMonoBehaviourSingleton<AudioService>.Instance.PlayOnClickSound();
        });

        Button confirmQuitBtn = confirmQuitBtnGO.GetComponent<Button>();
        confirmQuitBtn.onClick.AddListener(() =>
        {
            // The quit button is stored as LastSelectedGO, which the Cancel branch in Update
            // selects again.
            AMonoBehaviourSingleton<GUIMgr>.Instance.LastSelectedGO = confirmQuitBtnGO;
            AMonoBehaviourSingleton<GUIMgr>.Instance.InverseDisplayState(EMenuType.Quit);
            AMonoBehaviourSingleton<AudioService>.Instance.PlayOnClickSound();
        });
    }

    void OnEnable()
    {
        // This is reset on each opening, so one leftward input per opening jumps to the levels
        // button.
        cursorMoved = false;
    }

    void Update()
    {
        // GetAxisRaw is unsmoothed, so any leftward press reads below zero at once.
        if (Input.GetAxisRaw("Horizontal") < 0.0f && !cursorMoved)
        {
            AMonoBehaviourSingleton<GUIMgr>.Instance.GetEventSystem().SetSelectedGameObject(levelsBtnGO);
            cursorMoved = true;
        }

        // Skipped while the game is in the Quit state.
        if (Input.GetButtonDown("Cancel") && AMonoBehaviourSingleton<GameManager>.Instance.State != GameManager.GameState.Quit)
        {
            AMonoBehaviourSingleton<GUIMgr>.Instance.GetEventSystem().SetSelectedGameObject(AMonoBehaviourSingleton<GUIMgr>.Instance.LastSelectedGO);
        }
    }
}
