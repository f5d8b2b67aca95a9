using System.Collections;
using UnityEngine;

/// <summary>
/// Description: This is the Security Laser component, which implements the behaviour of a security laser
/// </summary>
public class SecurityLaser : OpeningItem
{

    int id;

    [SerializeField]
    GameObject lineConnect;
    [SerializeField]
    float discoverSpeed;
    [SerializeField]
    float flashingTime;
    /// <summary>
    /// Seconds before the laser's collider turns on and it is drawn.
    /// </summary>
    [SerializeField]
    float timeBeforeSpawn; // specify the time before to spawning
    /// <summary>
    /// Seconds between on and off toggles; 0 or less keeps the laser always on.
    /// </summary>
    [SerializeField]
    float activeRate;

    // AI Response Variable
    [SerializeField]
    Enemy[] enemyTab;
    private int count = 0;

    CapsuleCollider collider;

    // Process colors
    bool ratingDraw;

    // Renderers
    Renderer lineConnectRenderer;

    void Start()
    {
        id = GameManager.Instance.laserCount++;

        if (lineConnect)
        {
            lineConnectRenderer = lineConnect.GetComponent<Renderer>();
        }

        collider = transform.GetComponent<CapsuleCollider>();
        // Disabled until WaitBeforeEnable, so the player cannot trip it early.
        collider.enabled = false;   // Deactivate at the beginning

        // waiting the time before the beginning
        StartCoroutine(WaitBeforeEnable());
    }

    //launch the ray when we entered in a collider
    void OnTriggerEnter(Collider col)
    {
        if (!pending && col.transform.tag == "Player")
        {

            // Play laser sound
            AudioService.Instance.PlayClip("laser_sound", false);


            // Says that the trigger is now pending (in progress), do not let any more triggers from player activate the laser
            pending = true;

            // Starting the ray sequence
            crtRoutine = StartCoroutine(FlashAfterTrigger());

            // Alert Enemies of Security Laser
            foreach (Enemy enemy in enemyTab)
            {
                // One coroutine per listed enemy; each returns to its previous destination on
                // arrival.
                StartCoroutine(Alert(enemy));
            }

            // Do pressure plate line connect animation, do lineConnect animation
            if (lineConnectRenderer)
            {
                StartCoroutine(SmoothSetFloat());
            }


            // Setting boolean to true to activate the door opening/closing
            IsOn = !IsOn;
        }
    }

    // Sends AI to start investigation
    IEnumerator Alert(Enemy enemy)
    {
        // An enemy already on its way here from an earlier trip is left to that trip, which holds
        // its previous route.
        if (enemy.Navigation.destination.Approximately(transform.position, 1))
            yield break;
        // Saved before redirecting so the enemy can resume its previous route.
        Vector3 lastDest = enemy.Navigation.destination;

        enemy.Navigation.SetDestination(transform.position);                       // Set enemy NAV agent destination to this component
        // Waits until within 1 unit; an enemy that never arrives keeps this coroutine running.
        yield return new WaitUntil(() => enemy.transform.position.Approximately(transform.position, 1)); // Wait until enemy is within approximate distance of position
        enemy.Navigation.SetDestination(lastDest);
    }

    /// <summary>
    /// Alternates visibility every 0.1 seconds for flashingTime seconds, then draws the laser as its
    /// collider stands and accepts triggers again.
    /// </summary>
    IEnumerator FlashAfterTrigger()
    {
        float counter = 0;
        bool draw = false;
        // Handling laser flashing
        while (counter < flashingTime)
        {
            draw = !draw;

            GameManager.Instance.Player.SendLaserToComputeShader(id, collider.bounds.min, collider.bounds.max, draw);   // Sendlaser update tot computeshader

            counter += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        // Flashing may end on either phase, so the drawing is left matching the collider.
        GameManager.Instance.Player.SendLaserToComputeShader(id, collider.bounds.min, collider.bounds.max, collider.enabled);

        // Laser is not taking input from triggers
        pending = false;
    }

    // Waiting some seconds before to start (for laser enable)
    IEnumerator WaitBeforeEnable()
    {
        yield return new WaitForSeconds(timeBeforeSpawn);
        collider.enabled = true;
        GameManager.Instance.Player.SendLaserToComputeShader(id, collider.bounds.min, collider.bounds.max, true);   // Sendlaser update tot computeshader

        // The on/off cycle only starts if a positive activeRate is set.
        if (activeRate > 0)
            StartCoroutine(EnableRate());

    }

    // Process activation / deactivation
    IEnumerator EnableRate()
    {
        yield return new WaitForSeconds(activeRate);
        // The collider starts enabled, so the first toggle disables it while sending ratingDraw
        // false.
        collider.enabled = !collider.enabled;

        // Set draw attribute for computeshader lazer
        GameManager.Instance.Player.SendLaserToComputeShader(id, collider.bounds.min, collider.bounds.max,ratingDraw);
        // Draw state flips in step with the collider so the rendered beam matches whether it can
        // be tripped.
        ratingDraw = !ratingDraw;                               // Reverse draw attribute for computeshader lazer

        // Restarts itself rather than looping, creating a new coroutine each period until the
        // object is disabled or destroyed.
        StartCoroutine(EnableRate());
    }

    IEnumerator SmoothSetFloat()
    {
        float amount = 0;
        while (amount < 1)
        {
            lineConnectRenderer.material.SetFloat("_Amount", amount);
            amount += Time.deltaTime * discoverSpeed;
            yield return null;
        }
    }
}
