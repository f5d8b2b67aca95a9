/*
 * A fixed camera that repeats a two-phase cycle in the self-restarting Flash coroutine, sending
 * its view cone to the player's compute shader in each phase. pending flips at the start of each
 * phase: while true the camera ramps up its clear drawing and ignores the player; while false it
 * waits flashRate, open to detection, then draws its dot. Seeing the player in the open phase
 * starts SmoothSpot, which ends the game and names the killer if the player is still visible after
 * smoothSpotTime.
 */
using UnityEngine;
using System.Collections;

public class FlashingCamera : MonoBehaviour
{
    public delegate void OnPlayerSeen();
    public event OnPlayerSeen OnPlayerSpotted;

    private int id;

    //rating  clear(true)/dot(false)
    private bool ratingDraw;
    [SerializeField]
    private float flashRate = 1.0f;
    [SerializeField]
    private float smoothSpotTime = 0.3f;

    private bool pending;

    private Transform playerTr;
    private FieldOfView fov;
    private Coroutine crtRoutine;

    public void Start()
    {
        id = GameManager.Instance.enemyCount++;
        playerTr = GameManager.Instance.Player.transform;
        fov = GetComponentInChildren<FieldOfView>();

        crtRoutine = StartCoroutine(Flash());

        OnPlayerSpotted += () => GameManager.Instance.GameOver();
    }

    private void Update()
    {
        // pending is true only during the clear phase, so the camera detects the player only in
        // the other half of the cycle.
        if (!pending && CanSeePlayer())
        {
            if(GameManager.Instance.State != GameManager.GameState.GameOver)
            {
                StartCoroutine(SmoothSpot());
            }
        }
    }

    public IEnumerator Flash()
    {
        pending = !pending;
        if(pending)
        {
            //wait before drawing clear rating
            float timeToWait = 0;
            // Clamped at zero: with flashRate 1 it waits 0.5 s, with 0.3 it does not wait.
            if (flashRate - 0.5f > 0)
                timeToWait = flashRate - 0.5f;
            yield return new WaitForSeconds(timeToWait);

            ratingDraw = !ratingDraw;

            //draw clear rating in several shots
			float colorMultiplier = 0.25f;
			// Starting from 0.25 in steps of 0.075 every 0.05 s, about ten sends take about half a
			// second to reach full strength.
			while (colorMultiplier < 1) {
				colorMultiplier += 0.075f;
				GameManager.Instance.Player.SendPosToComputeShader (
					id, 
					transform.position,
					transform.TransformDirection (Vector3.forward),
					fov.ViewRadius,
					fov.ViewAngle / 2,
					false,
					ratingDraw,
					colorMultiplier
				);
				yield return new WaitForSeconds(0.05f);
			}
        }
        else
        {
            //wait 
            yield return new WaitForSeconds(flashRate);

            //draw dot rating
            ratingDraw = !ratingDraw;
			GameManager.Instance.Player.SendPosToComputeShader (
				id, 
				transform.position,
				transform.TransformDirection (Vector3.forward),
				fov.ViewRadius,
				fov.ViewAngle / 2,
				false,
				ratingDraw,
				1
			);
        }

        // Starts the next phase, so the clear and dot phases keep alternating.
        crtRoutine = StartCoroutine(Flash());
    }

    private IEnumerator SmoothSpot()
    {
        yield return new WaitForSeconds(smoothSpotTime);

        if (CanSeePlayer())
        {
            GameManager.Instance.GameOver();
            GUIMgr.Instance.KillerType = "Flashing Camera";
        }
    }

    public bool CanSeePlayer()
    {
        LayerMask mask = ~((1 << LayerMask.NameToLayer("SignatureTemp")) | (1 << LayerMask.NameToLayer("Window")) | (1 << LayerMask.NameToLayer("TutoTrigger")) | (1 << LayerMask.NameToLayer("CorruptedDataBlock")));
        RaycastHit hit;
        Vector3 direction = playerTr.position - transform.position;
        if (Vector3.Angle(direction, transform.TransformDirection(Vector3.forward)) <= fov.ViewAngle / 2)
        {
            if (Physics.Raycast(transform.position, direction, out hit, fov.ViewRadius, mask))
            {
                return hit.transform == playerTr;
            }
        }

        return false;
    }
}
