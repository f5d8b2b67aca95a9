using System.Collections;
using UnityEngine;
/// <summary>
/// Description : Class that manages the laser's behaviour. His value is sent to the Door script
/// after each activation. In this class, we play the particle laser and sound.
/// </summary>
public class Laser : OpeningItem
{
    /// <summary>
    /// Index into the player's laser array, taken from a shared counter incremented by every laser.
    /// </summary>
    int id;

    // Inspector variables
    [SerializeField]
    float flashingTime;
    bool pending;
    CapsuleCollider collider;
    Coroutine crtRoutine = null;

    void Start()
    {

        // Post-increment gives each laser a distinct slot: the first laser gets 0.
        id = GameManager.Instance.laserCount++;
        collider = transform.GetComponent<CapsuleCollider>();

        GameManager.Instance.Player.SendLaserToComputeShader(id, collider.bounds.min, collider.bounds.max, true);   // Add to array
    }

    //launch the ray when we entered in a collider
    private void OnTriggerEnter(Collider col)
    {
        // Pending blocks retriggering until the flash sequence ends.
        if (!pending && col.transform.tag == "Player")
        {
            // Says that the trigger is now pending (in progress), do not let any more triggers from player activate the laser
            pending = true;

            // Starting the ray sequence
            crtRoutine = StartCoroutine(FlashAfterTrigger());

            // Toggling IsOn raises OnActivate, so the doors check their items
            IsOn = !IsOn;
        }
    }

    public IEnumerator FlashAfterTrigger()
    {
        float counter = 0;
        bool draw = false;
        // Handling laser flashing
        while (counter < flashingTime)
        {
            draw = !draw;

            GameManager.Instance.Player.SendLaserToComputeShader(id, collider.bounds.min, collider.bounds.max, draw);   // Add to array

            // Each step waits 0.1 seconds, so a flashingTime of 1 gives ten toggles.
            counter += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        // Flashing may end on either phase, so the laser is left drawn.
        GameManager.Instance.Player.SendLaserToComputeShader(id, collider.bounds.min, collider.bounds.max, true);

        // Laser is not taking input from triggers
        pending = false;
    }
}
