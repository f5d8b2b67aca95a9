/*
 * Moves and styles the gameplay camera. Update derives UI mode from the game state, passes it to
 * the Animator and sets the bloom radius from the CRT effect weight. LateUpdate eases the camera
 * toward the target plus offset, in Gameplay only. SetPlayer fixes the follow target, which each
 * scene load restores, and the slerpMultiplier that scales the follow speed changes through a
 * coroutine.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.PostProcessing;
using System.Collections;

public class CameraBehaviour : MonoBehaviour
{
    [SerializeField]
    private Vector3 offset;
    [SerializeField]
    private Vector3 rotation;
    [SerializeField]
    [Range(0f, 1f)]
    private float slerpSpeed;
    [SerializeField]
    [Range(0f, 1f)]
    private float shakingStrength;

    private float slerpMultiplier = 1f;
    private Transform player;
    private Transform target;
    private Animator animator;
    private bool UImode = false;
    private float radius;
    private Vector3 defaultPosition;
    private BloomModel.Settings settings;
    private Coroutine slerpRoutine;

    public Transform Target
    {
        get { return target; }
        set { target = value; }
    }

    public float SlerpMultiplier
    {
        get { return slerpMultiplier; }
        // The setter starts a coroutine instead of assigning, so the getter reaches the new value
        // only after the ramp. A ramp still running is stopped, so two never pull against each other.
        set
        {
            if (slerpRoutine != null)
                StopCoroutine(slerpRoutine);
            slerpRoutine = StartCoroutine(SmoothSlerpTansition(value));
        }
    }

    public Vector3 Offset
    {
        get { return offset; }
    }

    public bool UIMode
    {
        get
        {
            return UImode;
        }
        set
        {
            UImode = value;
            if (UImode)
            {
                settings = GetComponent<PostProcessingBehaviour>().profile.bloom.settings;
                settings.bloom.radius = radius;
                GetComponent<PostProcessingBehaviour>().profile.bloom.settings = settings;
            }
            else
            {
                BloomModel.Settings baseSetting =
                    GetComponent<PostProcessingBehaviour>().profile.bloom.settings;
                baseSetting.bloom.radius = radius;
                GetComponent<PostProcessingBehaviour>().profile.bloom.settings = baseSetting;
            }
        }
    }

    void Start()
    {
        animator = GetComponent<Animator>();
        // Unscaled time keeps the UI open and close animation running while GameManager holds
        // Time.timeScale at 0 during Pause.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        this.transform.eulerAngles = rotation;
        defaultPosition = transform.position;
    }
    void Update()
    {
        SetUImode();
        animator.SetBool("UIOpen", UImode);
        // The radius is 3 minus four times the weight, clamped to 1..3: weight 0 gives 3, 0.25
        // gives 2, and 0.5 or more gives 1.
        radius = Mathf.Clamp(3f - (GetComponent<CRTImageEffect>().Weight * 2f / 0.5f), 1f, 3f);

        settings = GetComponent<PostProcessingBehaviour>().profile.bloom.settings;
        settings.bloom.radius = radius;
        GetComponent<PostProcessingBehaviour>().profile.bloom.settings = settings;
    }

    void LateUpdate()
    {
        // GameState lists Gameplay last, so this holds only in Gameplay, and Pause and the menus
        // freeze the follow.
        if (AMonoBehaviourSingleton<GameManager>.Instance.State > GameManager.GameState.Pause)
        {
            // The step is slerpSpeed times multiplier times frame time times 100: 0.1, 1 and 0.016
            // s move 0.16 of the remaining way each frame.
            transform.position = Vector3.Slerp(transform.position, target.position + offset,
                slerpSpeed * slerpMultiplier * (Time.smoothDeltaTime * 100));
        }
    }

    public void Shake()
    {
        // The offset is at most shakingStrength/10, so 0.1 at the top of the range, and the next
        // follow step pulls the camera back.
        this.transform.position += Random.insideUnitSphere * (shakingStrength / 10);
    }

    public void SetPlayer(Transform tr)
    {
        player = tr;
        target = player;
        // Each call adds another handler. On every load it restores the player as target and sets
        // the multiplier straight to 1, skipping the ramp.
        SceneManager.sceneLoaded += delegate (Scene scene, LoadSceneMode loadSceneMode) {
            target = player;
            slerpMultiplier = 1f;
        };
    }

    public void SetUImode()
    {
        if(AMonoBehaviourSingleton<GameManager>.Instance.State == GameManager.GameState.Gameplay)
        {
            UIMode = false;
        }
        else
        {
            UIMode = true;
        }
    }

    IEnumerator SmoothSlerpTansition(float value)
    {
        // Steps by 0.01 per 0.01 s of scaled time, then snaps to the exact value, so going from 1
        // to 0.5 takes about 50 steps with no overshoot left.
        if (value > slerpMultiplier)
        {
            while (slerpMultiplier < value)
            {
                slerpMultiplier += 0.01f;
                yield return new WaitForSeconds(0.01f);
            }
            slerpMultiplier = value;
        }
        else
        {
            while (slerpMultiplier > value)
            {
                slerpMultiplier -= 0.01f;
                yield return new WaitForSeconds(0.01f);
            }
            slerpMultiplier = value;
        }

    }
}
