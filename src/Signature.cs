/*
 * Lays a timed trail: pressing the Signature button while idle starts SetLine, which plays the
 * particle system and every LineAccuracy seconds records the emitter position and builds a trigger
 * cylinder between the last two points. Setting IsPlaying true starts TimeBombe, which clears it
 * after duration and so ends the loop; a second press ends it early and empties the current bar.
 * Each change of NbUses raises OnUse, whose handler picks the last full UI bar and drains it
 * through DecreaseCurrentUsedSBFillAmount. Particle size follows the player's walking or running
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Signature : MonoBehaviour
{
    /// <summary>
    /// Carries the remaining use count to OnUse handlers.
    /// </summary>
    public delegate void OnValueUpdate(int value);

    [SerializeField]
    private float duration = 0;
    
    [SerializeField]
    private int usesPerLevel = 0;
    
    [SerializeField, Range(0, 1)]
    private float walkingThickness = 0;
    [SerializeField, Range(0, 1)]
    private float runningThickness = 0;

    /// <summary>
    /// Newest trail segment, kept so the next one can link to it.
    /// </summary>
    private GameObject Cylinder;

    private ParticleSystem system;
    private ParticleSystem.MainModule module;
    private List<Vector3> WayPoints = new List<Vector3>();
    /// <summary>
    /// Seconds between recorded waypoints.
    /// </summary>
    private float LineAccuracy = 0.2f;

    /// <summary>
    /// Position of the newest waypoint in WayPoints.
    /// </summary>
    private int index;
    private bool isPlaying = false;
    /// <summary>
    /// Kept so ending the trail early can stop the pending timeout.
    /// </summary>
    private Coroutine timeBombeRoutine;

    public Coroutine DecreaseCoroutineRef;

	// Use this for initialization
	void Start ()
    {
        system = GetComponent<ParticleSystem>();
        module = system.main;
        // Particles live as long as the trail colliders, which are also destroyed after duration.
        module.startLifetime = duration;

        // Sets the thickness for the current state, and the subscription below follows later
        // changes.
        UpdateThickness((int)AMonoBehaviourSingleton<GameManager>.Instance.Player.State);

        AMonoBehaviourSingleton<GameManager>.Instance.Player.OnStateUpdate += (state) => UpdateThickness((int)state);

        OnUse += ((nbSignatures) => 
        {
            // Skips when the count equals usesPerLevel or while a bar is still draining.
            if (nbSignatures == usesPerLevel || AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB != null)
                return;

            Transform SignatureBarsTr = GameObject.FindGameObjectWithTag("SignatureBars").transform;

            Image tmpBar;

            // Scans children from the last one backwards, so the last full bar in child order is
            // used first.
            for (int i = SignatureBarsTr.childCount - 1; i >= 0; --i)
            {
                tmpBar = SignatureBarsTr.GetChild(i).GetChild(0).GetComponent<Image>();
            
                if (tmpBar.fillAmount == 1)
                {
                    AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB = tmpBar;
                    DecreaseCoroutineRef = StartCoroutine(DecreaseCurrentUsedSBFillAmount());

                    break;
                }
            }
        });
	}

    // Update is called once per frame
    void Update()
    {
        // Use runs before the decrement, so OnUse sees the reduced count: with 3 uses and
        // usesPerLevel 3, NbUses becomes 2, not 3, and a bar starts draining.
        if (Input.GetButtonDown("Signature") && !IsPlaying)
        {
            if(NbUses > 0)
            {
                Use();

                NbUses--;
            }
        }
        else if (Input.GetButtonDown("Signature") && IsPlaying)
        {
            // Setting false stops TimeBombe, and SetLine leaves its loop after its current wait.
            IsPlaying = false;
            AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB.fillAmount = 0;
            AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB = null;
        }
    }

    public void StopDecreaseCoroutine()
    {
        if (DecreaseCoroutineRef != null)
            StopCoroutine(DecreaseCoroutineRef);        
    }

    /// <summary>
    /// Any value other than Walking or Running leaves the size unchanged.
    /// </summary>
    private void UpdateThickness(int state)
    {
        switch ((PlayerState)state)
        {
            case PlayerState.Walking:
                    module.startSize = walkingThickness;
                break;
            case PlayerState.Running:
                    module.startSize = runningThickness;
                break;
        }
    }

    public int UsesPerLevel
    {
        get { return usesPerLevel; }
    }

    public bool IsPlaying
    {
        get { return isPlaying; }
        // True starts a new timeout on every assignment, and false cancels the pending one.
        set
        {
            isPlaying = value;

            if (isPlaying)
            {
                timeBombeRoutine = StartCoroutine(TimeBombe());
            }
            else if (timeBombeRoutine != null)
            {
                StopCoroutine(timeBombeRoutine);
                timeBombeRoutine = null;
            }
        }
    }

    public event OnValueUpdate OnUse;

    private int nbUses;
    public int NbUses
    {
        get { return nbUses; }
        set
        {
            // Raises OnUse on every assignment, even when the value is unchanged.
            nbUses = value;
            if(OnUse != null)
                OnUse(value);
        }
    }


    private void Use()
    {        
        StartCoroutine(SetLine());
    }

    void DrawColliderCylinder(Vector3 A, Vector3 B, float width)
    {
        // The cylinder primitive is 2 units tall, so the y scale is half the length: A=(0,0,0),
        // B=(0,4,0) gives y scale 2 at center (0,2,0).
        Vector3 dir = (B - A);
        float hauteur = dir.magnitude;
        Vector3 size = new Vector3(width, hauteur / 2, width);
        Vector3 center = A + (dir / 2);

        GameObject tempCylinderGo = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        SignatureCylinder tempCylinder = tempCylinderGo.AddComponent<SignatureCylinder>();

        // Set Previous Next
        if (Cylinder != null)
        {
            var lastCylinder = Cylinder.GetComponent<SignatureCylinder>();
            tempCylinder.Previous = lastCylinder;
            lastCylinder.Next = tempCylinder;
        }

        Cylinder = tempCylinderGo;
        // Each segment disappears duration seconds after it is made.
        Destroy(Cylinder, duration);
        // Only the trigger collider remains, and the particles supply the visuals.
        Destroy(Cylinder.GetComponent<MeshRenderer>());
        Destroy(Cylinder.GetComponent<MeshFilter>());
        Cylinder.GetComponent<Collider>().isTrigger = true;
        Cylinder.transform.position = center;
        // Aligns the cylinder's axis with the segment.
        Cylinder.transform.up = dir;
        Cylinder.transform.localScale = size;
        Cylinder.tag = "SignatureTemp";
        Cylinder.layer = LayerMask.NameToLayer("SignatureTemp");
    }

    IEnumerator TimeBombe()
    {
        yield return new WaitForSeconds(duration);
        IsPlaying = false;
    }


    IEnumerator SetLine()
    {
        WayPoints.Clear();
        WayPoints.Capacity = 0;
        index = 0;

        system.Play();
        IsPlaying = true;

        AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("signature_activation");

        while (IsPlaying)
        {
            Transform waypoint = system.transform;

            WayPoints.Add(waypoint.position);

            // The first point only starts the line; index-1 and index are always the last two
            // entries because index advances once per Add.
            if (WayPoints.Count > 1)
            {
                DrawColliderCylinder(WayPoints[index - 1], WayPoints[index], 1);
            }

            // A stop takes effect at the next step, up to LineAccuracy seconds later, without
            // adding a point.
            yield return new WaitForSeconds(LineAccuracy);
            index++;
        }

        system.Stop();

    }

    public IEnumerator DecreaseCurrentUsedSBFillAmount()
    {
        if (AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB != null)
        {
            // Drains 0.2 per second, so a full bar empties in about five seconds.
            float timeSlice = 0.2f;

            // Also ends if the bar is cleared elsewhere, as by the Signature button.
            while (AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB != null && AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB.fillAmount > 0)
            {
                AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB.fillAmount -= timeSlice * Time.deltaTime;

                if (AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB.fillAmount <= 0)
                {
                    // Clearing it lets the next use pick a new bar.
                    AMonoBehaviourSingleton<GUIMgr>.Instance.CurrentUsedSB = null;
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        yield return null;
    }
}
