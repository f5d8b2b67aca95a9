/*
 * Drives the player character. Each frame it reads stick and Run input, turns it into
 * camera-relative movement through the CharacterController, and keeps the walk and run animator
 * flags in step. Energy and state changes are clamped and announced through OnValueUpdate events,
 * and an energy change resizes the particles on the first grandchild. Trigger contacts handle
 * portals, collectibles, exits and slow-down zones. speedReduction drops inside corrupted blocks
 * and slammer auras, and a coroutine eases it back to 1 elsewhere. Awake creates the Ability from
 * its prefab and takes its Remains, and every scene load calls Reinitialize to restore position,
 * energy and effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(CharacterController))]
public class Player : MonoBehaviour
{
    /// <summary>
    /// This declares a new delegate type.
    /// </summary>
    public delegate void OnValueUpdate(float value);

    [System.Serializable]
    private struct playerCharacteristics
    {
        public int maxEnergy;
        public float walkSpeed;
        public float runSpeed;
        public float absorbAmount;
    }

    [SerializeField] private playerCharacteristics characteristics;
    [SerializeField] private GameObject abilityPrefab;
    /// <summary>
    /// Bounds of the idle particle start size. UpdateParticleQuantityOnMesh picks a point between
    /// them from the energy fraction.
    /// </summary>
    [SerializeField] private float minParticleSize = 0.3f;
    [SerializeField] private float maxParticleSize = 0.5f;

    /// <summary>
    /// Position taken in Awake. Reinitialize moves the player back here on each scene load.
    /// </summary>
    private Vector3 basePosition;
    private float energy;

    private bool isWalk = false;
    private bool isRun = false;
    /// <summary>
    /// Set once the exit has been used with all collectibles gathered. It silences the
    /// door-without-files clip for the rest of the level.
    /// </summary>
    private bool hasPassedDoorWithFiles = false;

    private Animator animator;
    private CharacterController controller;
    private Ability ability;
    private Remains remains;
    private Signature signature;
    private PlayerState state;
    /// <summary>
    /// Multiplier on every Speed result, where 1 means no slow-down. Trigger zones lower it, and
    /// ResetSpeedReduction raises it back to 1.
    /// </summary>
    private float speedReduction = 1.0f;
    /// <summary>
    /// True while the sonar button is up. Absorb input in Remains only acts while this is true, and
    /// Update aims the player with the right stick while it is false.
    /// </summary>
    private bool buttonReleased = true;
    /// <summary>
    /// Handle of the fading death coroutine, kept so Reinitialize can stop it.
    /// </summary>
    private Coroutine crtDeath;
    /// <summary>
    /// The corrupted block entered most recently. OnTriggerStay reads its radius and slow
    /// parameters, so a block must have been entered before its stay checks run.
    /// </summary>
    private CorruptedDataBlock cdbTrigger;
    private Coroutine crtResetSpeed;
    /// <summary>
    /// Set when the recovery coroutine starts and cleared only when a slow zone stops it. It stays
    /// true after the coroutine completes, so no new recovery starts until a slow zone clears it.
    /// </summary>
    private bool crtLaunched = false;

    // Trigger out of tutorial
    private bool outOfTutoTrigger = false;

    /// <summary>
    /// Last right-stick direction. It only turns the player when its length exceeds 0.5.
    /// </summary>
    private Vector3 lookdir = Vector3.zero;

    // Get the ability
    public Ability GetAbility
    {
        get { return ability; }
    }

    public Signature GetSignature
    {
        get { return signature; }
    }

    public event OnValueUpdate OnHPUpdate;
    public float Energy
    {
        get { return energy; }
        set
        {
            // The raw value is stored first and then clamped to the range 0 to maxEnergy, so
            // listeners always get the clamped value. With maxEnergy 100, setting 130 stores 100
            // and setting -5 stores 0.
            if ((energy = value) > characteristics.maxEnergy)
            {
                energy = characteristics.maxEnergy;
            }
            else if (energy < 0)
            {
                energy = 0;
            }

            if (OnHPUpdate != null)
            {
                OnHPUpdate(energy);
            }
        }
    }
    public int MaxEnergy
    {
        get { return characteristics.maxEnergy; }
    }

    public float AbsorbAmount
    {
        get { return characteristics.absorbAmount; }
    }

    public float Speed
    {
        get
        {
            // Absorbing takes priority over running. With walkSpeed 4, an ability reductionSpeed
            // of 25 and no zone slow-down, speed is 4 × 0.75 × 1 = 3.
            if (remains.Absorbing)
            {
                return characteristics.walkSpeed * (1 - ability.absorb.reductionSpeed / 100) * speedReduction;
            }
            else if (state == PlayerState.Walking)
            {
                return characteristics.walkSpeed * speedReduction;
            }
            else
            {
                return characteristics.runSpeed * speedReduction;
            }
        }
    }
    public event OnValueUpdate OnStateUpdate;
    public PlayerState State
    {
        get { return state; }
        set
        {
            state = value;
            if (OnStateUpdate != null)
            {
                OnStateUpdate((int)state);
            }
        }
    }
    public bool ButtonReleased
    {
        get { return buttonReleased; }
        set
        {
            buttonReleased = value;
            // Releasing the button (true) fires the sonar and marks the ability active. Pressing
            // it (false) only stores the flag.
            if (buttonReleased)
            {
                ability.Sonar();
                ability.Activated = true;
            }
        }
    }

    public event OnValueUpdate OnCollectiblePickUp;

    private void UpdateParticleQuantityOnMesh(float value)
    {
        // The first child of the first child must carry the idle ParticleSystem and its Renderer.
        // Reinitialize and PlayDeadAnimation use the same path.
        ParticleSystem.MainModule pMain = this.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().main;
        ParticleSystem.MinMaxCurve curve = pMain.startSize;
        // The size comes from Energy / MaxEnergy. With the default 0.3 to 0.5 range and 50 of 100
        // energy, the start size is 0.4.
        curve.constant = Mathf.Lerp(minParticleSize, maxParticleSize, Energy / MaxEnergy);

        // MinMaxCurve is a struct, so the edited curve has to be assigned back for the change to
        // take effect.
        pMain.startSize = curve;
    }

    private void Reinitialize()
    {
        GameManager.Instance.NbCollectibles = 0;

        transform.position = basePosition;
        Energy = characteristics.maxEnergy;
        State = PlayerState.Walking;
        signature.NbUses = signature.UsesPerLevel;

        speedReduction = 1.0f;

        // Stops a death fade that is still running, so it cannot keep lowering alpha after the
        // reset.
        if (crtDeath != null)
        {
            StopCoroutine(crtDeath);
        }

        crtDeath = null;

        ParticleSystem psIdle = this.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>();
        ParticleSystem.MainModule psMainIdle = psIdle.main;
        // Undoes PlayDeadAnimation's settings (gravity -3, lifetime 0.5) and, below, restores full
        // tint alpha.
        psMainIdle.gravityModifier = 2f;
        psMainIdle.startLifetime = 0.2f;

        Material matColor = this.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material;
        Color tintColor = matColor.GetColor("_TintColor");
        tintColor.a = 1;
        matColor.SetColor("_TintColor", tintColor);

        // Signature particles are stopped and cleared. Idle particles are cleared and restarted
        // only if they were already playing.
        if (signature.GetComponent<ParticleSystem>().isPlaying)
        {
            signature.GetComponent<ParticleSystem>().Stop();
            ParticleTools.ResetParticles(signature.GetComponent<ParticleSystem>());
        }

        if (psIdle.isPlaying)
        {
            psIdle.Stop();
            ParticleTools.ResetParticles(psIdle);
            psIdle.Play();
        }

        // Cleared on every level load, so the message for an exit touched without files plays
        // again in the new level.
        hasPassedDoorWithFiles = false;
    }

    /// <summary>
    /// Running needs the Run axis and no absorbing. The State setter raises OnStateUpdate every
    /// frame, even when the state does not change.
    /// </summary>
    private void UpdateState()
    {
        if (Input.GetAxis("Run") > 0 && !remains.Absorbing)
        {
            State = PlayerState.Running;
        }
        else
        {
            State = PlayerState.Walking;
        }
    }

    private void UpdateAnimation()
    {
        animator.SetBool("isWalk", isWalk);
        animator.SetBool("isRun", isRun);
    }

    /// <summary>
    /// Started from OnTriggerStay outside slow zones. WaitUntil calls ResetSpeedReduction once per
    /// frame until it returns true.
    /// </summary>
    private IEnumerator ResetSpeedReductionCoroutine()
    {
        crtLaunched = true;
        yield return new WaitUntil(ResetSpeedReduction);
    }

    private bool ResetSpeedReduction()
    {
        // Lerp(0, 1, 0.01) is 0.01, so speed recovers by 0.01 per frame: from 0.5 it takes 50
        // frames to reach 1.
        speedReduction += Mathf.Lerp(0, 1, 0.01f);
        if (speedReduction >= 1)
        {
            speedReduction = 1;
            return true;
        }

        return false;
    }

    public void ResetAnimation()
    {
        isRun = false;
        isWalk = false;
    }

    /// <summary>
    /// This method and the three below only forward to Remains, letting other objects reach its
    /// compute-shader data through the player.
    /// </summary>
    public void AddAbsorberToRemains(Component absorber)
    {
        remains.AddAbsorber(absorber);
    }

    public void AddWallToComputeShader(Vector3 extMin, Vector3 extMax, bool isWindow = false)
    {
        remains.AddWall(extMin, extMax, isWindow);
    }

    public void SendLaserToComputeShader(int id, Vector3 extMin, Vector3 extMax, bool draw)
    {
        remains.UpdateLaserData(id, extMin, extMax, draw);
    }

    public void SendPosToComputeShader(int id, Vector3 pos, Vector3 direction, float lifeAreaRadius, float viewAngle, bool drawLifeArea = true, bool drawFov = true, float colorMultiplier = 1)
    {
        remains.AddEnemyToComputeShader(id, pos, direction, lifeAreaRadius, viewAngle, drawLifeArea, drawFov, colorMultiplier);
    }

    private IEnumerator PlayDeadAnimation()
    {
        // Negative gravity makes the idle particles rise, and the longer lifetime lets them trail
        // as the mesh fades.
        ParticleSystem.MainModule psMainIdle = this.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().main;
        psMainIdle.gravityModifier = -3f;
        psMainIdle.startLifetime = 0.5f;

        Material matColor = this.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material;
        Color tintColor = matColor.GetColor("_TintColor");
        // Alpha drops by 0.012 every 0.03 s and is clamped at 0. From 1 that is 84 steps, about
        // 2.5 s.
        while(tintColor.a > 0)
        {
            tintColor = matColor.GetColor("_TintColor");
            tintColor.a -= 0.012f;
            if(tintColor.a < 0)
            {
                tintColor.a = 0;
            }
            matColor.SetColor("_TintColor", tintColor);

            yield return new WaitForSeconds(0.03f);
        }
    }

    void Awake()
    { 
        // Storing base position
        basePosition = transform.position;
        // Base stats
        Energy = characteristics.maxEnergy;
        State = PlayerState.Walking;
        // Signature is found on a child. Its uses are refilled here and again in Reinitialize.
        signature = GetComponentInChildren<Signature>();
        signature.NbUses = signature.UsesPerLevel;

        controller = GetComponent<CharacterController>();

        // Save ref
        ability = Instantiate(abilityPrefab).GetComponent<Ability>();
        remains = ability.GetComponent<Remains>();

        animator = GetComponent<Animator>();

        SceneManager.sceneLoaded += (scene, loadSceneMode) =>
        {
            Reinitialize();
        };

        // A lost run starts the fade and keeps its handle so Reinitialize can stop it.
        GameManager.Instance.OnPlayerFinished += (bool victory) =>
        {
            if (!victory)
            {
                crtDeath = StartCoroutine(PlayDeadAnimation());
            }
        };

        GameManager.Instance.OnStateUpdate += (int state) =>
        {
            if (state == (int)GameManager.GameState.GameOver)
            {
                ResetAnimation();
            }
        };

        // Added after Energy was first set above, so that first assignment does not touch the
        // particles.
        OnHPUpdate += (float value) =>
        {
            UpdateParticleQuantityOnMesh(value);
        };
    }

    // Update is called once per frame
    void Update()
    {
        // State and animator flags are refreshed before the intro check, so they update even while
        // movement is blocked.
        UpdateState();
        UpdateAnimation();

        // Relies on enum order: every state up to and including Intro blocks movement and aiming.
        if (GameManager.Instance.State <= GameManager.GameState.Intro)
        {
            return;
        }

        /* Updating position */
        // Get directional input
        Vector3 dir = new Vector3();

        // Horizontal input only applies on the ground. In the air dir stays zero, so only gravity
        // moves the player.
        if (controller.isGrounded)
        {
            dir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

            // Diagonal input is clamped to length 1 so it is no faster than straight input.
            // Smaller stick deflections keep their partial speed.
            if (dir.magnitude > 1)
            {
                dir = dir.normalized;
            }

            if (GameManager.Instance.State != GameManager.GameState.GameOver)
            {
                // 0.2 is the stick dead zone. Below it the player is idle; above it the player
                // walks or runs depending on the Run axis.
                if (Input.GetAxis("Run") > 0 && !remains.Absorbing && dir.magnitude != 0)
                {
                    isWalk = false;
                    isRun = true;
                }
                else if (dir.magnitude <= 0.2f)
                {
                    isRun = false;
                    isWalk = false;
                }
                else
                {
                    isRun = false;
                    isWalk = true;
                }

                // Rotating by the camera's yaw makes pushing up move the player away from the
                // camera.
                dir = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0) * dir;

                if (dir.magnitude > 0.2f)
                {
                    transform.rotation = Quaternion.LookRotation(dir);
                }

                dir *= Speed;
            }
            else
            {
                // No control from input once the game is over.
                dir = Vector3.zero;
            }


        }

        // Gravity is added as a speed rather than accumulated, so the fall speed stays at
        // gravity.y each frame.
        dir.y += Physics.gravity.y;

        // Apply movement
        controller.Move(dir * Time.deltaTime);

        // While the sonar button is held, the right stick aims the player and overrides the facing
        // set by movement. VerticalRight is negated.
        if (!ButtonReleased)
        {
            lookdir = new Vector3(Input.GetAxis("HorizontalRight"), 0, -Input.GetAxis("VerticalRight"));
            if(lookdir.magnitude > 0.5f)
            {
                lookdir = lookdir.normalized;
                lookdir = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0) * lookdir;
                transform.rotation = Quaternion.LookRotation(lookdir);
            }
        }
    }

    private void OnDrawGizmos()
    {
        // The ability exists only once Awake has run, so not in edit mode.
        if (ability != null)
            Gizmos.DrawWireSphere(this.transform.position, ability.absorb.attractRadius);
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Portal"))
        {
            // Loads the target scene. The sceneLoaded handler then runs Reinitialize.
            SceneManager.LoadScene(collider.GetComponent<Portal>().sceneId);

            GameManager.Instance.State = GameManager.GameState.Gameplay;
        }
        else if (collider.CompareTag("Collectible"))
        {
            // The counter holds the collectibles still missing, and the exit branch below only
            // acts when it reaches 0.
            GameManager.Instance.NbCollectibles--;
            AudioService.Instance.PlayClip("collectibles", false);
            Destroy(collider.gameObject);
        }
        else if (collider.CompareTag("Exit") && GameManager.Instance.NbCollectibles == 0)
        {
            AudioService.Instance.PlayClip("door", false);
            GameManager.Instance.LevelDone();
            hasPassedDoorWithFiles = true;
        }
        else if (collider.CompareTag("Exit") && GameManager.Instance.NbCollectibles != 0 && !hasPassedDoorWithFiles)
        {
            AudioService.Instance.PlayClip("door_without_files", false);
        }
        else if (collider.CompareTag("CorruptedDataBlock"))
        {
            // Stored for the radius and slow checks in OnTriggerStay.
            cdbTrigger = collider.GetComponent<CorruptedDataBlock>();
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if(collider.CompareTag("TutoTrigger"))
        {
            outOfTutoTrigger = false;
        }
        else if (collider.CompareTag("CorruptedDataBlock") && Vector3.Magnitude(collider.transform.position - this.gameObject.transform.position) <= cdbTrigger.reductionSpeedRadius)
        {
            // Inside the block's radius, any recovery is stopped and speedReduction is blended
            // toward a target that shrinks with closeness and slow strength. At distance 2 with
            // reductionSpeed 50, Lerp(0.4, 0, 0.5) = 0.2, then Lerp(0.2, 1, 0.9) = 0.92 from full
            // speed. Repeated frames bring it toward 0.2.
            if(crtLaunched)
            {
                StopCoroutine(crtResetSpeed);
                crtLaunched = false;
            }

            speedReduction = Mathf.Lerp(Mathf.Lerp((collider.transform.position - this.gameObject.transform.position).magnitude * 0.2f, 0, cdbTrigger.absorbParameters.reductionSpeed / 100), speedReduction, 0.9f);
        }
        else if (collider.CompareTag("Slammer") && Vector3.Magnitude(collider.transform.position - this.gameObject.transform.position) <= collider.GetComponent<Slammer>().SlowAuraPower)
        {
            // Same blend as the corrupted block, with SlowAuraPower used both as the radius and as
            // the slow-down percentage.
            if (crtLaunched)
            {
                StopCoroutine(crtResetSpeed);
                crtLaunched = false;
            }

            speedReduction = Mathf.Lerp(Mathf.Lerp((collider.transform.position - this.gameObject.transform.position).magnitude * 0.2f, 0, collider.GetComponent<Slammer>().SlowAuraPower / 100), speedReduction, 0.9f);
        }
        else if(!crtLaunched)
        {
            // Any other trigger, or a slow zone out of range, starts recovery once.
            crtResetSpeed = StartCoroutine(ResetSpeedReductionCoroutine());
        }
    }

    /// <summary>
    /// Returns IEnumerator, so Unity runs it as a coroutine. Any trigger exit arms the flag, and if
    /// no TutoTrigger stay clears it within 0.5 s, the camera goes back to following the player.
    /// </summary>
    private IEnumerator OnTriggerExit(Collider col)
    {
        outOfTutoTrigger = true;

        yield return new WaitForSeconds(0.5f);

        if (outOfTutoTrigger)
        {
            Camera.main.GetComponent<CameraBehaviour>().Target = transform;
            Camera.main.GetComponent<CameraBehaviour>().SlerpMultiplier = 1f;
        }
    }
}
