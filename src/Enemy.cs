/*
 * A patrolling NavMeshAgent enemy driven by a state machine. Each frame Update refreshes the list
 * of SignatureTemp objects and UpdateEnemyState picks a state from sight of the player, the life
 * area and visible signatures. Setting State to a new value calls Action, which stops the running
 * state coroutine and any chase, then starts the coroutine for the new state, storing it in
 * crtCoroutine. The pending flag, raised during Alert, holds the current state until the coroutine
 * clears it. Seeing the player starts a short delayed recheck that ends the game.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;
using UnityEngine.UI;

public class Enemy : MonoBehaviour
{
    //ID
    protected int id;

    public NavMeshAgent Navigation { get { return navigation; } set { navigation = value; } }

    //EDITOR
    [SerializeField]
    protected Vector3[] steps;
    [SerializeField]
    protected float pauseTime;
    [SerializeField]
    protected float waitAfterPlayerEntrance;
    [SerializeField]
    protected float moveSpeed;
    [SerializeField]
    protected float sprintSpeed;
    [SerializeField]
    protected float acceleration;
    [SerializeField]
    protected float angularSpeed;
    [SerializeField]
    protected float TimeToRotateOnPlayerEntrance;
    [SerializeField]
    protected float lifeAreaRadius = 5;
    [SerializeField]
    private float smoothSpotTime = 0.18f;

    //COMPONENTS
    protected Vector3 startPos = Vector3.zero;
    protected Quaternion startRot;
    protected Animator animator;
    protected GameObject hitSignature;
    protected GameObject[] cylindersTab;
    protected Transform playerTr;
    protected FieldOfView fov;
    protected NavMeshAgent navigation;

    //VAR
    protected int stepCount;
    //Animation
    protected bool isWalk;
    protected bool isRun;
    /// <summary>
    /// True while an Alert coroutine runs; UpdateEnemyState will not switch to FollowingSignature
    /// or Routine while it is set.
    /// </summary>
    protected bool pending;
    protected Coroutine FollowingRoutine;
    protected Coroutine crtCoroutine;
    protected EnemyState state;

    public EnemyState State
    {
        get { return state; }
        set
        {
            // Only a real change runs Action, so UpdateEnemyState can assign the same state every
            // frame without restarting its coroutine.
            if (state != value)
            {
                state = value;
                Action();
            }
        }
    }

    public int StepCount { get { return stepCount; } set { stepCount = value; } }

    protected virtual void Awake()
    {
        navigation = GetComponent<NavMeshAgent>();
    }

    protected virtual void Start()
    {
        // Post-increment: the first enemy or camera to start gets 0, and the shared counter moves
        // on for the next.
        id = GameManager.Instance.enemyCount++;

        navigation.speed = moveSpeed;
        navigation.acceleration = acceleration;
        navigation.angularSpeed = angularSpeed;

        // StepCount starts at 0 here, so the first patrol target is steps[0]; enemies without
        // steps stay at their start pose.
        if (steps.Length != 0)
        {
            isWalk = true;
            navigation.SetDestination(steps[StepCount]);
        }

        // Recorded so step-less enemies can walk back to this spot and face the original direction
        // in EnemyRoutine and SmoothRot.
        startPos = transform.position;

        startRot = transform.rotation;

        playerTr = GameManager.Instance.Player.transform;

        fov = GetComponentInChildren<FieldOfView>();
        animator = GetComponent<Animator>();
        crtCoroutine = StartCoroutine(EnemyRoutine());
    }

    protected virtual void Update()
    {
        cylindersTab = GameObject.FindGameObjectsWithTag("SignatureTemp");

        UpdateEnemyState();
        UpdateAnime();

        // Sends this enemy's id, position, facing, life-area radius and half view angle to the
        // player's compute shader each frame.
        GameManager.Instance.Player.SendPosToComputeShader(
            id, 
            transform.position, 
            transform.TransformDirection(Vector3.forward), 
            lifeAreaRadius, 
            fov.ViewAngle /2, 
            true,
            true,
            1
            );
    }

    private void OnDrawGizmos()
    {
		Gizmos.DrawWireSphere(transform.position,lifeAreaRadius);
    }

    protected virtual void UpdateEnemyState()
    {
        // Computed before the checks so Action can hand this frame's hit to FollowSignature.
        hitSignature = CanSeeSignature();

        if (CanSeePlayer())
            State = EnemyState.PlayerSpotted;
        else if (PlayerInLifeArea())
            State = EnemyState.Alert;
        else if (hitSignature != null)
        {
            if (!pending)
                State = EnemyState.FollowingSignature;
        }
        else if (!pending)
        {
            navigation.isStopped = false;
            State = EnemyState.Routine;
        }
    }

    protected virtual void UpdateAnime()
    {
        animator.SetBool("isWalk", isWalk);
        animator.SetBool("isRun", isRun);
    }

    protected virtual IEnumerator EnemyRoutine()
    {
        if (steps.Length > 0)
        {
            //next step
            yield return new WaitUntil(() => transform.position.Approximately(steps[StepCount], 0.1f));

            // Wraps the index: with 3 steps it runs 0, 1, 2, 0.
            if (StepCount < steps.Length - 1)
                StepCount++;
            else
                StepCount = 0;

            isWalk = false;
            isRun = false;

            yield return new WaitForSeconds(pauseTime);

            //next step
            isWalk = true;
            isRun = false;
            navigation.SetDestination(steps[StepCount]);
            // Restarts itself for the next leg and stores the new handle in crtCoroutine, so
            // Action stops the live pass.
            crtCoroutine = StartCoroutine(EnemyRoutine());
        }
        else
        {
            isWalk = false;
            isRun = false;

            //goback to statur pos
            navigation.SetDestination(startPos);

            // A step-less enemy walks back to where it started, then snaps to its starting
            // rotation on arrival.
            yield return new WaitUntil(() => transform.position.Approximately(startPos, 0.1f));
            transform.rotation = startRot;
        }

        yield return null;
    }

    protected virtual IEnumerator Alert()
    {
        //sound
        AudioService.Instance.PlayClip("zone_de_vie");

        //pending
        pending = true;

        //SMOOTH ROTATION
        navigation.isStopped = true;
        // The agent stays stopped for waitAfterPlayerEntrance before turning to where the player
        // is at that moment.
        yield return new WaitForSeconds(waitAfterPlayerEntrance);
        Quaternion targetRot = Quaternion.LookRotation(playerTr.position - transform.position, Vector3.up);
        // SmoothRot runs on its own and is not stored, so pending is cleared right away while the
        // turn continues.
        StartCoroutine(SmoothRot(targetRot));

        //start moving
        navigation.isStopped = false;

        //nopending
        pending = false;
    }

    protected virtual IEnumerator FollowSignature(GameObject hit)
    {
        navigation.speed = sprintSpeed;
        SignatureCylinder nextSignatureCylinder = null;
        navigation.SetDestination(hit.transform.position);
        navigation.isStopped = false;
        while (true)
        {
            // A destroyed cylinder compares equal to null in Unity, which ends the chase.
            if (hit == null)
                break;

            // Once within 1 unit of the current target, the chase moves one link along the
            // cylinder chain through Next.
            if(navigation.remainingDistance < 1)
            {
                SignatureCylinder signatureCylinder = hit.GetComponent<SignatureCylinder>();
                if (signatureCylinder.Next == null)
                {
                    if (nextSignatureCylinder == null)
                        break;
                    else
                    {
                        signatureCylinder = nextSignatureCylinder;
                        nextSignatureCylinder = signatureCylinder.Next;
                    }
                }
                else
                {
                    // With a chain A, B, C and A reached, the target becomes B and C is kept in
                    // nextSignatureCylinder.
                    hit = signatureCylinder.Next.gameObject;
                    navigation.SetDestination(hit.transform.position);
                    nextSignatureCylinder = signatureCylinder.Next.Next;
                }
            }

            yield return null;
        }
    }

    protected virtual IEnumerator SmoothRot(Quaternion target)
    {
        float i = 0;
        float rate = 1 / TimeToRotateOnPlayerEntrance;
        // i grows by deltaTime divided by TimeToRotateOnPlayerEntrance, so with 0.5 s it reaches 1
        // after about 0.5 s; Slerp starts each frame from the current rotation, so the turn eases
        // out and lands on the target once i reaches 1.
        while (i < 1)
        {
            i += Time.deltaTime * rate;
            transform.rotation = Quaternion.Slerp(transform.rotation, target, i);
            yield return null;
        }

        // Enemies without patrol steps then turn back to their start rotation at the same rate.
        if(steps.Length == 0)
        {
            i = 0;
            while (i < 1)
            {
                i += Time.deltaTime * rate;
                transform.rotation = Quaternion.Slerp(transform.rotation, startRot, i);
                yield return null;
            }
        }

    }

    protected virtual void PlayerSpotted()
    {
        if(GameManager.Instance.State != GameManager.GameState.GameOver)
        {
            StartCoroutine(SmoothSpot());
        }
    }

    private IEnumerator SmoothSpot()
    {
        // Grace period: the player must still be visible after smoothSpotTime (0.18 s by default)
        // for the game to end.
        yield return new WaitForSeconds(smoothSpotTime);

        if (CanSeePlayer())
        {
            GameManager.Instance.GameOver();
        }
    }

    protected virtual bool CanSeePlayer()
    {
        // The four excluded layers never block the ray, so only other colliders can hide the
        // player.
        LayerMask mask = ~((1 << LayerMask.NameToLayer("SignatureTemp")) | (1 << LayerMask.NameToLayer("Window")) | (1 << LayerMask.NameToLayer("TutoTrigger")) | (1 << LayerMask.NameToLayer("CorruptedDataBlock")));
        RaycastHit hit;
        Vector3 direction = playerTr.position - transform.position;
        // ViewAngle is the full cone, so the player must lie within half of it on either side of
        // forward.
        if (Vector3.Angle(direction, transform.TransformDirection(Vector3.forward)) <= fov.ViewAngle / 2)
        {
            if (Physics.Raycast(transform.position, direction, out hit, fov.ViewRadius, mask))
            {
                // True only when the first collider hit within ViewRadius belongs to the player's
                // transform.
                return hit.transform == playerTr;
            }
        }

        return false;
    }

    protected virtual GameObject CanSeeSignature()
    {
        LayerMask mask = ~((1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Window")) | (1 << LayerMask.NameToLayer("TutoTrigger")) | (1 << LayerMask.NameToLayer("CorruptedDataBlock")));
        RaycastHit hit;

        foreach (GameObject cylinder in cylindersTab)
        {
            Vector3 direction = cylinder.transform.position - transform.position;
            // Compared against the full ViewAngle, a cone twice as wide as the one CanSeePlayer
            // uses.
            if (Vector3.Angle(direction, transform.TransformDirection(Vector3.forward)) <= fov.ViewAngle)
            {
                if (Physics.Raycast(transform.position, direction, out hit, fov.ViewRadius, mask))
                {
                    // Returns the first object tagged SignatureTemp that a ray hits, in
                    // cylindersTab order, which may be a different cylinder from the one aimed at;
                    // null when none is seen or the list is empty.
                    if (hit.collider.gameObject.tag == "SignatureTemp")
                        return hit.transform.gameObject;
                }
            }
        }

        return null;
    }

    protected virtual bool PlayerInLifeArea()
    {
        LayerMask mask = ~((1 << LayerMask.NameToLayer("SignatureTemp")) | (1 << LayerMask.NameToLayer("Window")) | (1 << LayerMask.NameToLayer("TutoTrigger")) | (1 << LayerMask.NameToLayer("CorruptedDataBlock")));
        RaycastHit hit;
        Vector3 direction = playerTr.position - transform.position;
        // No angle test: any direction counts, but the ray stops at lifeAreaRadius and walls in
        // between still block it.
        if (Physics.Raycast(transform.position, direction, out hit, lifeAreaRadius, mask))
        {
            return hit.transform == playerTr;
        }

        return false;
    }

    /// <summary>
    /// Only crtCoroutine is stopped. Coroutines started elsewhere, such as SmoothRot or SmoothSpot,
    /// keep running. An Alert stopped on the way leaves neither pending nor its chase behind.
    /// </summary>
    protected virtual void Action()
    {       
        if(crtCoroutine != null)
            StopCoroutine(crtCoroutine);
        if (FollowingRoutine != null)
            StopCoroutine(FollowingRoutine);
        pending = false;

        switch (State)
        {
            case EnemyState.Routine:
                if (crtCoroutine != null)
                    StopCoroutine(crtCoroutine);
                crtCoroutine = StartCoroutine(EnemyRoutine());
                // Restores walking speed after a sprint, and re-targets the current step because
                // other states moved the destination.
                navigation.speed = moveSpeed;

                //Takes the current step
                if (steps.Length > 0)
                    navigation.SetDestination(steps[StepCount]);
                break;

            case EnemyState.Alert:
                crtCoroutine = StartCoroutine(Alert());
                break;

            case EnemyState.FollowingSignature:
                isWalk = false;
                isRun = true;
                crtCoroutine = StartCoroutine(FollowSignature(hitSignature));
                break;

            case EnemyState.PlayerSpotted:
                PlayerSpotted();
                break;
        }
    }
}
