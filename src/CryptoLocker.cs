/*
 * An enemy that, on entering its life area, turns to the player, chases them for
 * timeFollowingPlayer seconds at sprint speed, then resumes its previous destination. Its state
 * update checks only sight and the life area, so it never follows signatures. The chase is
 * FollowPlayer, which re-targets the player every 0.2 s.
 */
using UnityEngine;
using System.Collections;

public class CryptoLocker : Enemy
{
    [SerializeField] float timeFollowingPlayer;

    protected override void Update()
    {
        UpdateEnemyState();
        UpdateAnime();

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

    protected override void UpdateEnemyState()
    {
            if (CanSeePlayer())
                State = EnemyState.PlayerSpotted;
            else if (PlayerInLifeArea())
                State = EnemyState.Alert;
            else if (!pending)
            {
                // pending stays true during Alert's chase, so leaving the life area keeps the
                // Alert state instead of falling back to Routine.
                navigation.isStopped = false;
                State = EnemyState.Routine;
            }
    }

    protected override IEnumerator Alert()
    {
        //sound
        AudioService.Instance.PlayClip("zone_de_vie");

        //pending
        pending = true;

        //SMOOTH ROTATION
        navigation.isStopped = true;
        navigation.speed = sprintSpeed;
        // Saved before the chase overwrites the destination, and restored at the end.
        Vector3 lastDest = navigation.destination;
        yield return new WaitForSeconds(waitAfterPlayerEntrance);
        Quaternion targetRot = Quaternion.LookRotation(playerTr.position - transform.position, Vector3.up);
        StartCoroutine(SmoothRot(targetRot));

        //animation
        isWalk = false;
        isRun = true;

        //following player
        FollowingRoutine = StartCoroutine(FollowPlayer());

        //start moving
        navigation.isStopped = false;

        //wait
        yield return new WaitForSeconds(timeFollowingPlayer);

        //end following player
        StopCoroutine(FollowingRoutine);

        //back to routine
        isRun = false;
        isWalk = true;
        navigation.speed = moveSpeed;
        navigation.SetDestination(lastDest);

        //nopending
        pending = false;
    }

    public IEnumerator FollowPlayer()
    {
        navigation.SetDestination(playerTr.position);

        yield return new WaitForSeconds(0.2f);

        // Each pass starts and stores its successor, so FollowingRoutine holds the live instance
        // for StopCoroutine.
        FollowingRoutine = StartCoroutine(FollowPlayer());
    }

    protected override void PlayerSpotted()
    {
        base.PlayerSpotted();

        // Set after the base call, whose game over comes only after a delayed recheck.
        GUIMgr.Instance.KillerType = "CryptoLocker";
    }
}
