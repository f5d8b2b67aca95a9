/*
 * A security camera that sweeps back and forth and ends the game when it sees the player. Start
 * takes an id from the game manager, sets the sweep between the starting yaw and that yaw plus
 * angle, and starts SmoothRot. Each Update tests line of sight with CanSeePlayer, using the child
 * FieldOfView's radius and angle. A sighting starts SmoothSpot, which calls GameOver only if the
 * player is still visible smoothSpotTime seconds later. Every frame, the camera's position, facing
 * and half view angle are sent to SendPosToComputeShader.
 */
using UnityEngine;
using System.Collections;

public class SecurityCamera : MonoBehaviour
{
    /// <summary>
    /// Seconds each pass of the sweep takes.
    /// </summary>
    [SerializeField]
    private float rotTime = 1f;
    /// <summary>
    /// Seconds the camera holds at each end before turning back.
    /// </summary>
    [SerializeField]
    private float pauseDuration = 2f;
    /// <summary>
    /// Degrees added to the starting yaw to get the far end of the sweep.
    /// </summary>
    [SerializeField]
    private float angle = 90f;
    /// <summary>
    /// Delay before a sighting is checked again and turned into a game over.
    /// </summary>
    [SerializeField]
    private float smoothSpotTime = 0.3f;

    public delegate void OnPlayerSeen();
    public event OnPlayerSeen OnPlayerSpotted;
    /// <summary>
    /// Taken from enemyCount, which is then incremented, so each camera started gets the next
    /// number.
    /// </summary>
    private int id;

    private Vector3 pos = Vector3.zero;
    private Vector3 target = Vector3.zero;
    private Transform playerTr;
    /// <summary>
    /// False while turning toward target and true while returning to pos; it flips after each
    /// pause.
    /// </summary>
    private bool onComeBack = false;
    private FieldOfView fov;
    private Coroutine crtRoutine;

    public void Start()
    {
        id = AMonoBehaviourSingleton<GameManager>.Instance.enemyCount++;
        pos = transform.eulerAngles;
        target = pos;
        target.y += angle;
        playerTr = AMonoBehaviourSingleton<GameManager>.Instance.Player.transform;
        fov = GetComponentInChildren<FieldOfView>();

        crtRoutine = StartCoroutine(SmoothRot());

        OnPlayerSpotted += delegate ()
        {
            AMonoBehaviourSingleton<GameManager>.Instance.GameOver();
        };
    }

    public void Update()
    {
        // This starts a new SmoothSpot on every frame the player is visible, so several can be
        // waiting at once. The GameOver check stops new ones once the game has ended.
        if (CanSeePlayer() && AMonoBehaviourSingleton<GameManager>.Instance.State != GameManager.GameState.GameOver)
            StartCoroutine(SmoothSpot());

        // Half of ViewAngle is sent, the same half-cone that CanSeePlayer tests.
        AMonoBehaviourSingleton<GameManager>.Instance.Player.SendPosToComputeShader(id, transform.position, transform.TransformDirection(Vector3.forward), fov.ViewRadius, fov.ViewAngle * 0.5f, false, true, 1.0f);
    }

    private IEnumerator SmoothSpot()
    {
        yield return new WaitForSeconds(smoothSpotTime);
        // This second check keeps a glimpse shorter than smoothSpotTime from ending the game.
        if (CanSeePlayer())
        {
            AMonoBehaviourSingleton<GameManager>.Instance.GameOver();
            AMonoBehaviourSingleton<GUIMgr>.Instance.KillerType = "Security Camera";
        }
    }

    /// <summary>
    /// Each pass lerps from the end the last pass reached toward target or pos, pauses, flips
    /// direction and starts itself again, so it runs until the object is stopped. The angles read
    /// back from the transform would wrap, and send the return the long way around.
    /// </summary>
    public IEnumerator SmoothRot()
    {
        float progress = 0;
        Vector3 startingRot = onComeBack ? target : pos;
        while (progress <= rotTime)
        {
            progress += Time.deltaTime;
            if (!onComeBack)
                transform.eulerAngles = Vector3.Lerp(startingRot, target, progress / rotTime);
            else
                transform.eulerAngles = Vector3.Lerp(startingRot, pos, progress / rotTime);
            yield return null;
        }
        yield return new WaitForSeconds(pauseDuration);
        onComeBack = !onComeBack;
        // Each pass starts a fresh coroutine instead of looping, and crtRoutine holds the newest
        // one.
        crtRoutine = StartCoroutine(SmoothRot());
    }

    public bool CanSeePlayer()
    {
        // The SignatureTemp, Window, TutoTrigger and CorruptedDataBlock layers are left out of the
        // mask, so they never block the view.
        LayerMask collideWith = ~( (1 << LayerMask.NameToLayer("SignatureTemp")) | (1 << LayerMask.NameToLayer("Window")) | (1 << LayerMask.NameToLayer("TutoTrigger")) | (1 << LayerMask.NameToLayer("CorruptedDataBlock")) );
        RaycastHit hit;
        Vector3 targetDir = playerTr.position - transform.position;
        // The player must lie within half of ViewAngle of the forward axis (45 degrees either side
        // for a view of 90). The ray toward them must then hit the player first within ViewRadius.
        if (Vector3.Angle(targetDir, transform.TransformDirection(Vector3.forward)) <= fov.ViewAngle * 0.5f)
        {
            if (Physics.Raycast(transform.position, targetDir, out hit, fov.ViewRadius, collideWith))
            {
                if (hit.transform == playerTr)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        else
            return false;
    }
}
