using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Player sonar: charge an arc while Fire is held, then emit particles scaled to the arc and spend
/// energy.
/// </summary>
public class Ability : MonoBehaviour
{

    

    public AbsorbParameters absorb;

    // Sonar
    [Serializable]
    struct SonarParameters
    {
        /// <summary>
        /// Charge rate, scaled by 100 per second: a value of 1 grows the angle by 100 degrees per
        /// second.
        /// </summary>
        public float dosageSpeed;   // Speed at which the sonar charges
        [HideInInspector]
        public float minCost;       // Minimun energy required to use sonar
        /// <summary>
        /// Entered as a whole-number percentage but limited to 0 to 1 here; Start divides it by 100
        /// again.
        /// </summary>
        [Range(0, 1)]
        public float costMultiplier;    // Sonar energy multiplier
        public float cost;              // Sonar energy used depends of MultiplierCost
        [Range(1, 3)]
        public float speedDecreaseStrength;     // Decreases sonar sparkle particle speed
        [HideInInspector]
        public float lastSonarUse;      // Time of the last sonar use
        public float cooldown;          // Sonar cooldown depends of last sonar use
    }
    [SerializeField]
    SonarParameters sonar;

    // Particle system
    ParticleSystem system;
    DosageSonar dosageSonar;

    // Player component
    Player player;

    // Sound management
    bool chargingSoundIsPlaying;
    bool chargingIdleSoundIsPlaying;

    // Update delegates
    public delegate void OnSoundUpdate();

    public event OnSoundUpdate OnDosageSound;
    public event OnSoundUpdate OnDosageIdleSound;

    // Whether the ability can be used
    bool activated = true;
    public bool Activated
    {
        get { return activated; }
        set { activated = value; }
    }

    // Rotation adjustment accumulated while charging
    Vector3 rotation = Vector3.zero;

    public DosageSonar DosageSonar
    {
        get
        {
            return dosageSonar;
        }
    }

    AudioSource audioPlayer;

    void Start()
    {
        player = GameManager.Instance.Player;                       // Get player component
        dosageSonar = transform.GetChild(0).GetComponent<DosageSonar>();
        
        system = GetComponent<ParticleSystem>();                    // Get particle system component

        // Starting at minus the cooldown makes the first cooldown check pass immediately.
        sonar.lastSonarUse = -sonar.cooldown;                       // Let the player use the sonar immediately (start the game with the last sonar use being the cooldown negated so its -cooldown)
        // Runs once per Start; the same object calling Start again would divide again.
        sonar.costMultiplier = sonar.costMultiplier / 100;          // Convert the percentage
        // Minimum energy means the cost of the arc reached after one unit of charge speed.
        sonar.minCost = sonar.cost * (sonar.dosageSpeed * sonar.costMultiplier); // min energy required to use the sonar

        // Allows data blitz to work in a cross scene setting
        DontDestroyOnLoad(gameObject);


        // Subscribed once since the object persists, resetting particles and cooldown on each
        // load, and removed in OnDestroy.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) { Reinitialize(); }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }


    void Update()
    {
        // Only control ability during gameplay
        if (GameManager.Instance.State < GameManager.GameState.Gameplay)  return;

        // Update data blitz position to always replicate the player's
        transform.position = player.transform.position;
        dosageSonar.transform.rotation = player.transform.rotation;

        

        // Sonar/Emitter System
        if (Input.GetAxisRaw("Fire") != 0 && player.Energy >= sonar.minCost && Time.time - sonar.lastSonarUse >= sonar.cooldown)
        {
            Dosage();

            // Deactivate ability by holding B
            if (Input.GetAxis("Deactivate") > 0)
            {
                // Cancels this charge; activated stays false until something sets it back.
                activated = false;

                // Kill dosage charging sound
                AudioService.Instance.StopClip("charging_sound");
            }
        }
        else if (!player.ButtonReleased)                                    // Check if began dosage, but has now released
        {
            chargingSoundIsPlaying = false;
            chargingIdleSoundIsPlaying = false;

            // Stop charging sound
            AudioService.Instance.StopClip("charging_sound");             

            // Play shot sound
            if (activated)                
                AudioService.Instance.PlayClip("shot", false);          

            player.ButtonReleased = true;
        }
    }

    public float GetAbilityCost()
    {
        // If ability is done charging
        if (player.ButtonReleased)
        {
            // Reports full energy while not charging, so nothing is shown as spent.
            return player.MaxEnergy;                                        // Return max energy so it is gone from inventory when done charging
        }

        // Preview of energy left after the next charge step, counting the angle about to be added.
        return player.MaxEnergy - sonar.cost * ((dosageSonar.sonarAngle.ViewAngle + sonar.dosageSpeed * Time.deltaTime * 100) * sonar.costMultiplier);
    }

    /// <summary>
    /// Charges the sonar ability's size
    /// </summary>
    public void Dosage()
    {
        if (!activated)
        {
            // A cancelled charge keeps the arc at zero.
            dosageSonar.sonarAngle.ViewAngle = 0;
            return;
        }

        player.ButtonReleased = false;

        // Setting min and max values for angle
        if (dosageSonar.sonarAngle.ViewAngle <= 0)
        {
            // Clamps the angle to 0 to 360 before growing it; the step below can still push it
            // past 360 for one frame.
            dosageSonar.sonarAngle.ViewAngle = 0;
        } else if(dosageSonar.sonarAngle.ViewAngle >= 360)
        {
            dosageSonar.sonarAngle.ViewAngle = 360;
        }

        if (!chargingSoundIsPlaying)
        {
            AudioService.Instance.PlayClip("charging_sound", false);    // Play charging sound
            chargingSoundIsPlaying = true;                          // Dosage sound is now playing
        }

        // Growth stops when the next step's cost would exceed current energy; energy is only spent
        // on release in Sonar.
        float cost = (player.Energy - sonar.cost *
                    ((dosageSonar.sonarAngle.ViewAngle +
                    sonar.dosageSpeed * Time.deltaTime * 100) *
                    sonar.costMultiplier));                    // Update sonar cost

        // Do dosage if available
        if (cost >= 0)
        {
            dosageSonar.sonarAngle.ViewAngle += sonar.dosageSpeed * Time.deltaTime * 100;                // Update sonar size
            // Half of each angle step is added to rotation so the arc centre lines up when
            // emitted.
            rotation += new Vector3(0, 0.5f * sonar.dosageSpeed * Time.deltaTime * 100, 0f); // Update rotation
        }
    }

    /// <summary>
    /// Releases the sonar ability
    /// </summary>
    public void Sonar()
    {
        // Check if ability is activated
        if (activated)
        {
            ParticleSystem.ShapeModule shape = system.shape;                        // Initialize shape of particle system

            // The particle arc matches the charged angle in degrees.
            shape.arc = dosageSonar.sonarAngle.ViewAngle;                                      // Changing particle system's arc to sonar size

            ParticleSystem.Burst[] burstList = new ParticleSystem.Burst[system.emission.burstCount];    // Each Burst represents a moment in time when emission occurs
            system.emission.GetBursts(burstList);                               // Get all the particle system bursts and get ready to process them

            for (int i = 0; i < burstList.Length; i++)
            {
                // Scale the emissions with the arc so the emitted particles keep the same density along the arc
                burstList[i].minCount = (short)shape.arc;                                  // Set minimum count of the particles in the fake circle to correspond with sonar size
                burstList[i].maxCount = (short)shape.arc;                                  // Set max count of the particles in the fake circle to correspond with sonar size
            }

            system.emission.SetBursts(burstList);                               // Save changes

            // Tilts the emitter flat and offsets it 90 degrees from the player's facing, plus the
            // charge rotation.
            transform.eulerAngles = new Vector3(90, player.transform.rotation.eulerAngles.y - 90, 0) + rotation;    // Correcting orientation of the particle system
            rotation = Vector3.zero;                                            // rotation reset

            ParticleSystem.MainModule main = system.main;

            // Wider arcs emit slower particles: with strength 2, a 100 degree arc gives speed 50
            // and a 200 degree arc 25. A zero arc divides by zero.
            main.startSpeed = 50 / (shape.arc / (200 / sonar.speedDecreaseStrength));           // Regulate the particles' speed

            // Energy spent scales with the arc: cost times arc times the multiplier.
            player.Energy = (player.Energy - sonar.cost * (shape.arc * sonar.costMultiplier));  // Remove energy depending on the size of the arc

            sonar.lastSonarUse = Time.time;                                     // Set the sonar's last use to now so the player must wait for cooldown again

            system.Play();                                                      // Release particle system's particles
        }
        // Cleared even when deactivated so the charge mesh disappears.
        dosageSonar.sonarAngle.ViewAngle = 0;                                              // Remove dosage mesh
    }

    void Reinitialize()
    {
        // Stops particles from a previous scene so they do not linger after loading.
        if (system.isPlaying)
        {
            // Ensured ability does not carry on to any in-between scene (In transition between scenes) after scene reload/switch
            system.Stop();      // Stops ability use
            ParticleTools.ResetParticles(system);       // Reset particle system of ability
        }

        sonar.lastSonarUse = -sonar.cooldown;                                   // Attempt to allow player to use ability immediately
    }
}
