/*
 * Runs the menus, HUD and on-screen cursor across scene loads. Awake builds the main-menu and
 * all-scene menus. Initialize hooks the GameManager events and scene callbacks and creates the
 * cursor, and it must run before the cursor is used. InitForGamePlay adds the HUD and in-game
 * menus. Update toggles pause, steps back through menus on Cancel and moves the cursor. menuOnTop
 * tracks the last menu toggled so Cancel knows what to close, and scene loads or hiding a group of
 * menus clear it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIMgr : AMonoBehaviourSingleton<GUIMgr>
{
    [SerializeField]
    private GameObject HUD;
    [SerializeField]
    private GameObject cursorCanvasPrefab;
    private RectTransform cursorRectTransform;
    private Camera camera;
    [SerializeField]
    private Menu[] menus;

    private const string MENUS_SCENE_NAME = "Menus";


    private Cursor cursor;
    private Vector3 cursorPosition;
    /// <summary>
    /// Set by SetCursorPosition and cleared once the cursor reaches cursorPosition.
    /// </summary>
    private bool cursorMoved;
    private bool lerpCursorPos = true;
    private Image currentUsedSB;
    private GameObject lastSelectedGO;
    private string killerType;
    /// <summary>
    /// Holds the single element opened by DisplaySomeGUIElement, and Cancel closes it before any
    /// menu.
    /// </summary>
    private GameObject gui_element;

    private Menu menuOnTop;

    public Camera UICamera
    {
        get
        {
            return camera;
        }
    }

    public Cursor UICursor
    {
        get
        {
            return cursor;
        }
    }

    public Image CurrentUsedSB
    {
        get
        {
            return currentUsedSB;
        }

        set
        {
            currentUsedSB = value;
        }
    }

    public GameObject LastSelectedGO
    {
        get
        {
            return lastSelectedGO;
        }

        set
        {
            lastSelectedGO = value;
        }
    }

    public string KillerType
    {
        get
        {
            return killerType;
        }

        set
        {
            killerType = value;
        }
    }

    void Awake()
    {
        InitializeAllMenusOfType(GetAllMenusOfType(EMenuInitializeScene.MainMenu), false, true);
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        // Given the enum order, State >= Pause holds only for Pause and Gameplay. The Options
        // check keeps Pause from toggling while Options is open.
        if (Input.GetButtonDown("Pause") &&
            AMonoBehaviourSingleton<GameManager>.Instance.State >= GameManager.GameState.Pause &&
            !GetMenu(EMenuType.Options).IsShowed())
        {
            InverseDisplayState(EMenuType.Pause);

            // Flips between Pause and Gameplay. The State setter runs GameManager's handlers,
            // which set the time scale and the cursor.
            AMonoBehaviourSingleton<GameManager>.Instance.State = (
                AMonoBehaviourSingleton<GameManager>.Instance.State ==
                GameManager.GameState.Pause ? GameManager.GameState.Gameplay : GameManager.GameState.Pause);
        }

        if (Input.GetButtonDown("Cancel") &&
            AMonoBehaviourSingleton<GameManager>.Instance.State != GameManager.GameState.Quit)
        {
            if(gui_element != null)
            {
                gui_element.SetActive(false);
                // Outside Gameplay the cursor is needed again to navigate menus.
                if (AMonoBehaviourSingleton<GameManager>.Instance.State != GameManager.GameState.Gameplay)
                    cursor.gameObject.SetActive(true);
                gui_element = null;
            }else
                if (menuOnTop != null && menuOnTop.MenuPrefab != null)
                {
                    AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("go_back_sound", false);

                    // Read before the toggle, because InverseDisplayState replaces menuOnTop.
                    EMenuType parentsParentMenuType = menuOnTop.parentMenuType;

                    if (menuOnTop.MenuType == EMenuType.Pause)
                    {
                        AMonoBehaviourSingleton<GameManager>.Instance.State = GameManager.GameState.Gameplay;
                    }

                    // Toggles the top menu and then its parent, if it has one; for example, Cancel
                    // in Options during Gameplay returns to Pause.
                    InverseDisplayState(menuOnTop.MenuType);

                    if (parentsParentMenuType != EMenuType.NULL)
                        InverseDisplayState(parentsParentMenuType);
                }
        }

        MoveCursorPosition();

    }

    IEnumerator displayDeathCanvas()
    {
        cursor.gameObject.SetActive(false);
        // The wait is in real time, so it still passes while the time scale is 0.
        yield return new WaitForSecondsRealtime(3f);
        cursor.gameObject.SetActive(true);
        GetEventSystem().SetSelectedGameObject(GameObject.Find("RestartBtn"));
        GetMenu(EMenuType.Death).ShowMenu();
        // Also stops every other coroutine on this behaviour.
        StopAllCoroutines();
    }

    public void Initialize()
    {
        // Each call adds another set of handlers; GameManager.Start makes the one call.
        AMonoBehaviourSingleton<GameManager>.Instance.OnPlayerFinished += delegate (bool victory) {
            if (victory)
            {
                GetMenu(EMenuType.Win).ShowMenu();
                // Stopping coroutines cancels a pending death screen.
                StopAllCoroutines();
            }
            else
            {
                StartCoroutine(displayDeathCanvas());
            }
        };

        AMonoBehaviourSingleton<GameManager>.Instance.OnStateUpdate += delegate (int state) {
            if (state == (int)GameManager.GameState.Gameplay)
            {
                HUD.SetActive(true);
                cursor.gameObject.SetActive(false);
                // Options opened during play returns to Pause on Cancel; OnMenusSceneLoaded clears
                // this link again.
                GetMenu(EMenuType.Options).parentMenuType = EMenuType.Pause;
            }
            else if (state == (int)GameManager.GameState.Menu)
            {
                OnMenusSceneLoaded();
            }else if(state == (int)GameManager.GameState.Pause)
            {
                cursor.gameObject.SetActive(true);
            } else if (state == (int)GameManager.GameState.GameOver)
            {
                currentUsedSB = null;
                cursor.gameObject.SetActive(true);
            }
        };

        SceneManager.sceneLoaded += delegate (Scene scene, LoadSceneMode LoadSceneMode)
        {
            menuOnTop = null;
        };

        SceneManager.sceneUnloaded += delegate (Scene scene)
        {
            //if we unload the GUI (by name, since a lookup finds only loaded scenes)
            if (scene.name == MENUS_SCENE_NAME)
            {
                HideAllMenusOfType(EMenuInitializeScene.MainMenu);
            }
        };

        // Needs an object tagged UIDisplayCamera in a loaded scene.
        transform.GetComponent<Canvas>().worldCamera =
            GameObject.FindGameObjectWithTag("UIDisplayCamera").GetComponent<Camera>();
        camera = transform.GetComponent<Canvas>().worldCamera;
        cursor = Instantiate(cursorCanvasPrefab).GetComponentInChildren<Cursor>();
        cursorRectTransform = cursor.GetComponent<RectTransform>();
        // The cursor sits on the prefab's canvas, which is kept alive across loads.
        DontDestroyOnLoad(cursor.transform.parent.gameObject);
    }

    public void InitForGamePlay()
    {
        // Replaces the prefab reference with its scene instance, so later SetActive calls act on
        // the copy.
        HUD = Instantiate(HUD);
        DontDestroyOnLoad(HUD);

        // Awake already built the AllScene menus, and they are skipped here because
        // initializeAllMenus is false.
        InitializeAllMenusOfType(GetAllMenusOfType(EMenuInitializeScene.InGame));
        HUD.SetActive(true);
        HideAllMenusOfType(EMenuInitializeScene.MainMenu);
    }

    public void DisplaySomeGUIElement(GameObject element)
    {
        this.gui_element = element;
        this.gui_element.SetActive(true);
        EventSystem.current.SetSelectedGameObject(null);
        cursor.gameObject.SetActive(false);
    }

    public void ResetSignatureBars()
    {
        Transform signatureBars = GameObject.FindGameObjectWithTag("SignatureBars").transform;

        // Each child's first child must hold the Image, whose fill is reset to full.
        for (int i = signatureBars.childCount - 1; i >= 0; i--)
        {
            Image image = signatureBars.GetChild(i).GetChild(0).GetComponent<Image>();
            image.fillAmount = 1f;
        }
    }

    public void InverseDisplayState(EMenuType type)
    {
        menuOnTop = GetMenu(type).InverseDisplayState();
    }

    public void BackToMainMenu()
    {
        // LoadScene finishes on the next frame, so the Menu state handlers run before the new
        // scene is in place.
        SceneManager.LoadScene(MENUS_SCENE_NAME);
        AMonoBehaviourSingleton<GameManager>.Instance.State = GameManager.GameState.Menu;
    }

    private void OnMenusSceneLoaded()
    {
        ResetSignatureBars();
        HideAllMenusOfType(EMenuInitializeScene.InGame);
        HUD.SetActive(false);
        cursor.gameObject.SetActive(true);
        currentUsedSB = null;

        // From the main menu, Options has no parent, so Cancel only closes it.
        GetMenu(EMenuType.Options).parentMenuType = EMenuType.NULL;
    }

    /// <summary>
    /// Initialize or say when menus now more need to be initialize
    /// </summary>
    public void InitializeAllMenusOfType(Menu[] menus, bool setActive = false, bool initializeAllMenus = false)
    {
        foreach (var menu in menus)
        {
            // AllScene menus are built only when initializeAllMenus is set, and the others in the
            // array always are. Each built menu is kept across loads and starts shown or hidden
            // according to setActive.
            if ((menu.InitializeScene == EMenuInitializeScene.AllScene && initializeAllMenus) ||
                menu.InitializeScene != EMenuInitializeScene.AllScene)
            {
                menu.Initialize();
                DontDestroyOnLoad(menu.MenuInstanciated);
                menu.MenuInstanciated.SetActive(setActive);
            }
        }
    }

    /// <summary>
    /// Get menu
    /// </summary>
    public Menu GetMenu(EMenuType whichMenu)
    {
        // Returns the first menu of that type, or null if none matches.
        return Array.Find(menus, delegate (Menu menu) {
            return menu.MenuType == whichMenu;
        });
    }    /// <summary>
         /// Disable all menu in arrays
         /// </summary>
    private void HideAllMenusOfType(EMenuInitializeScene menusToHide = EMenuInitializeScene.AllScene)
    {
        // With the default AllScene argument only AllScene menus match, since GetAllMenusOfType
        // always includes them.
        foreach(var menu in GetAllMenusOfType(menusToHide))
        {
            menu.HideMenu();
        }

        menuOnTop = null;
    }

    private Menu[] GetAllMenusOfType(EMenuInitializeScene menuType = EMenuInitializeScene.AllScene)
    {
        return Array.FindAll(menus, delegate (Menu menu) {
            // For example, MainMenu yields every MainMenu menu plus every AllScene menu.
            return menu.InitializeScene == EMenuInitializeScene.AllScene ? true : menu.InitializeScene == menuType;
        });
    }

    public EventSystem GetEventSystem()
    {
        return EventSystem.current;
    }

    public void SetCursorPosition(Vector3 cursorPosition, bool lerpCursorPos = true)
    {
        this.cursorPosition = cursorPosition;
        cursorMoved = true;
        this.lerpCursorPos = lerpCursorPos;
    }

    private void MoveCursorPosition()
    {
        if (cursorMoved)
        {
            if (lerpCursorPos)
            {
                // Unscaled time keeps the cursor moving while paused; a speed of 10 at 0.016 s
                // covers 16% of the remaining gap per frame.
                cursorRectTransform.position = Vector3.Lerp(cursorRectTransform.position, cursorPosition,
                Time.unscaledDeltaTime * cursor.moveCursorSpeed);
            }
            else
            {
                cursorRectTransform.position = cursorPosition;
            }

            // The move ends once Approximately reports the cursor within 0.001, and a snap ends it
            // on the same frame.
            if (cursorPosition.Approximately(cursorRectTransform.position, 0.001f))
            {
                cursorMoved = false;
            }
        }
    }
}
