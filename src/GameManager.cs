/*
 * Holds the game state and the play session. The State setter raises OnStateUpdate, and Start
 * subscribes StateChanged to it, so each write through the property applies timer, time scale,
 * audio mixer and player changes. Start keeps this object and a camera across loads, loads the
 * next scene in build order and initializes the GUI. The first Gameplay state spawns the session.
 * GameOver and LevelDone end a level and raise OnPlayerFinished. Scene unloads reset the counters
 * and stop coroutines.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : AMonoBehaviourSingleton<GameManager>
{

    [HideInInspector]
    public enum GameState
    {
        Boot,
        Splash,
        Quit,
        Menu,
        Intro,
        GameOver,
        Pause,
        Gameplay
    }

    [HideInInspector]
    public int enemyCount;
    [HideInInspector]
    public int wallCount;
    [HideInInspector]
    public int laserCount;

    private GameState state;
    [SerializeField]
    private GameObject cameraPrefab;
    [SerializeField]
    private GameObject playerPrefab;
    private Player player;
    private bool sessionInitialized;
    private Timer timer;
    private int nbCollectibles;

    public GameState State
    {
        get
        {
            return state;
        }
        set
        {
            // Handlers run in subscription order after the field is written, so they read the new
            // state.
            state = value;
            if (OnStateUpdate != null)
            {
                OnStateUpdate(((int)value));
            }
        }
    }

    public Player Player
    {
        get
        {
            return player;
        }
    }

    public delegate void OnValueUpdate(int value);
    public event OnValueUpdate OnStateUpdate;
    public event OnValueUpdate OnCollectibleUpdate;

    public delegate void OnPlayerFinish(bool victory);
    public event OnPlayerFinish OnPlayerFinished;

    public int NbCollectibles
    {
        get
        {
            return nbCollectibles;
        }

        set
        {
            // Raises OnCollectibleUpdate with the new total; ResetCounters writes the field
            // directly, so no event fires then.
            nbCollectibles = value;
            if (OnCollectibleUpdate != null)
            {
                OnCollectibleUpdate(value);
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        DontDestroyOnLoad(gameObject);
        OnStateUpdate += delegate (int value) {
            StateChanged();
        };

        DontDestroyOnLoad(Instantiate(cameraPrefab));
        // Loads the scene after this one in build order, for example index 1 after index 0; the
        // load completes on the next frame.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);

        timer = GetComponent<Timer>();

        SceneManager.sceneLoaded += delegate (Scene scene, LoadSceneMode LoadSceneMode) {

            // Writes the field, not State, so reaching the Menus scene raises no OnStateUpdate and
            // StateChanged does not run.
            if (scene == SceneManager.GetSceneByName("Menus"))
            {
                state = GameState.Menu;
                AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("Intruder", false);
            }
        };
        SceneManager.sceneUnloaded += delegate (Scene scene)
        {
            ResetCounters();
        };

        AMonoBehaviourSingleton<GUIMgr>.Instance.Initialize();
        UnityEngine.Cursor.lockState = CursorLockMode.Locked;

        AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("Startup_sound", false);

        SceneManager.sceneUnloaded += delegate (Scene Scene)
        {
            StopAllCoroutines();
        };
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.U))
        {
            // U toggles the OS cursor lock between Locked and None.
            UnityEngine.Cursor.lockState = UnityEngine.Cursor.lockState == CursorLockMode.Locked ? CursorLockMode.None : CursorLockMode.Locked;
        }

    }

    void ResetCounters()
    {
        enemyCount = 0;
        wallCount = 0;
        laserCount = 0;
        nbCollectibles = 0;
    }

    public void GameOver()
    {
        // Only the first death or finish in a level counts; later calls return once State is
        // GameOver.
        if(State != GameState.Gameplay)
        {
            return;
        }

        // State is set first, so StateChanged and the GUI state handler run before the
        // OnPlayerFinished handlers.
        State = GameState.GameOver;
        AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("death_sound", false);

        if (OnPlayerFinished != null)
        {
            OnPlayerFinished(false);
        }
    }

    public void LevelDone()
    {
        if (State != GameState.Gameplay)
        {
            return;
        }

        State = GameState.GameOver;

        if (OnPlayerFinished != null)
        {
            OnPlayerFinished(true);
        }
    }

    private void InitSession()
    {
        this.player = Instantiate(playerPrefab).GetComponent<Player>();

        DontDestroyOnLoad(player.gameObject);
        // Expects Camera.main to carry a CameraBehaviour.
        Camera.main.GetComponent<CameraBehaviour>().SetPlayer(Player.transform);
        AMonoBehaviourSingleton<GUIMgr>.Instance.InitForGamePlay();
    }

    private void StateChanged()
    {
        // Boot, Splash, Quit and Intro have no case and change nothing here.
        switch(State)
        {
            case GameState.Menu:
                
                // No player exists before the first Gameplay, so the player is hidden only once a
                // session is up.
                if (sessionInitialized)
                {
                    player.gameObject.SetActive(false);
                    player.GetAbility.gameObject.SetActive(false);
                }

                timer.Pause();
                // Restores normal time after a Pause set it to 0.
                Time.timeScale = 1;

                break;
            case GameState.Gameplay:
                // The first Gameplay creates the player, the camera follow and the HUD; later ones
                // reactivate the player and its ability.
                if (!sessionInitialized)
                {
                    InitSession();
                    sessionInitialized = true;
                }
                else
                {
                    player.gameObject.SetActive(true);
                    player.GetAbility.gameObject.SetActive(true);
                }

                //resetting every important stuff
                AMonoBehaviourSingleton<AudioService>.Instance.SoundMixer.SetFloat("MusicIGVol", 0);
                AMonoBehaviourSingleton<AudioService>.Instance.SoundMixer.SetFloat("ChargingVol", 0);

                Player.GetComponentInChildren<Signature>().IsPlaying = false;

                timer.Play();
                Time.timeScale = 1;
                break;

            case GameState.GameOver:
                AMonoBehaviourSingleton<AudioService>.Instance.StopClip("charging_sound");
                AMonoBehaviourSingleton<AudioService>.Instance.StopClip("absorb");

                Player.GetAbility.DosageSonar.sonarAngle.ViewAngle = 0f;
                AMonoBehaviourSingleton<AudioService>.Instance.SoundMixer.SetFloat("MusicIGVol", -10);

                Player.GetSignature.StopDecreaseCoroutine();

                timer.Pause();
                break;
            case GameState.Pause:
                // ChargingVol goes to -80 and MusicIGVol to -10 here, and Gameplay puts both back
                // to 0.
                AMonoBehaviourSingleton<AudioService>.Instance.SoundMixer.SetFloat("ChargingVol", -80);
                AMonoBehaviourSingleton<AudioService>.Instance.SoundMixer.SetFloat("MusicIGVol", -10);
                AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("pause_sound", false);
                timer.Pause();
                // A time scale of 0 freezes scaled time, while the UI animation, cursor movement
                // and death-screen wait run on unscaled time.
                Time.timeScale = 0;
                break;
        }
    }

}
