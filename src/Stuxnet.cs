/*
 * An enemy that follows its steps path and teleports on alternate legs. EnemyRoutine waits for the
 * agent to reach steps[StepCount], advances or wraps StepCount, pauses, sets the next destination
 * and restarts itself. The StepCount setter flips isReadyToTp on each write, so the flag
 * alternates, and the leg back to the first step always teleports. When the flag is set,
 * StuxnetTpSign holds the agent, shows signs at both ends, warps it and may play a 3D sound.
 * Without a path, the enemy returns to startPos and its starting rotation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class Stuxnet : Enemy
{
    [SerializeField]
    private GameObject tpSignPrefab;

    [SerializeField]
    private float timeBeforeTp = 1f;

    [SerializeField]
    private float distanceTriggerSound = 15f;

    private bool isReadyToTp = false;

    /// <summary>
    /// The two sign instances from the latest teleport: one where the agent stood, one at its
    /// destination.
    /// </summary>
    private GameObject firstGAO, secondGAO;

    public int StepCount
    {
        get { return stepCount; }
        set
        {
            stepCount = value;
            // Writing 0 at the path end flips the flag again, right after EnemyRoutine cleared it.
            isReadyToTp = !isReadyToTp;
        }
    }

    override protected IEnumerator EnemyRoutine()
    {
        if (steps.Length > 0) // If it has a walking path :
        {
            // The teleport runs alongside this routine, and the wait below ends once the warp
            // lands the agent on the step.
            if (isReadyToTp)
            {
                isWalk = false;
                isRun = false;
                StartCoroutine(StuxnetTpSign());
            }
            // Approximately uses its default of 0.1, so the agent must be within 0.1 on every
            // axis.
            yield return new WaitUntil(() => Vector3Extension.Approximately(transform.position, steps[StepCount]));
            isWalk = false;
            isRun = false;
            // Increment current position in case the enemy will loop
            if (StepCount < steps.Length - 1)
                StepCount++;
            else // Reset to first position
            {
                isReadyToTp = false;
                StepCount = 0;
            }

            // AI will now wait for some times
            yield return new WaitForSeconds(pauseTime);

            // Then, go back to the next point
            isWalk = true;
            isRun = false;
            // On a teleport leg this destination is set as well, but StuxnetTpSign holds the speed
            // at 0 until the warp.
            navigation.SetDestination(steps[StepCount]);

            // Call again the coroutine
            crtCoroutine = StartCoroutine(EnemyRoutine());
        }
        else // Going back at startPos
        {
            isWalk = false;
            isRun = false;

            navigation.SetDestination(startPos);

            // This ends once the agent is within 0.1 per axis of startPos; the starting rotation
            // is then restored.
            yield return new WaitUntil(() => Vector3Extension.Approximately(transform.position, startPos));

            transform.rotation = startRot;
        }
        yield return null;
    }

    private IEnumerator StuxnetTpSign()
    {
        navigation.speed = 0f;
        firstGAO = Instantiate(tpSignPrefab, transform.position, tpSignPrefab.transform.rotation);
        // StepCount already points to the next step here, so this sign marks the destination.
        secondGAO = Instantiate(tpSignPrefab, steps[StepCount], tpSignPrefab.transform.rotation);
        Destroy(firstGAO, timeBeforeTp);
        Destroy(secondGAO, timeBeforeTp);
        yield return new WaitForSeconds(timeBeforeTp);
        // Warp places the agent on the step at once, without walking the path.
        navigation.Warp(steps[StepCount]);
        navigation.speed = moveSpeed;
        // The distance is measured from where the agent arrived.
        if (Vector3.Distance(AMonoBehaviourSingleton<GameManager>.Instance.Player.transform.position, transform.position) <= distanceTriggerSound)
        {
            AudioSource audioSrc = AMonoBehaviourSingleton<AudioService>.Instance.GetAudioSource("tp_stuxnet", false);
            // spatialBlend 1 makes the sound fully 3D at the arrival point: full volume within
            // minDistance, fading logarithmically out to maxDistance.
            audioSrc.spatialBlend = 1;
            audioSrc.rolloffMode = AudioRolloffMode.Logarithmic;
            audioSrc.minDistance = distanceTriggerSound / 2f;
            audioSrc.maxDistance = distanceTriggerSound;
            audioSrc.transform.position = transform.position;
            audioSrc.Play();
        }
    }

    protected override void PlayerSpotted()
    {
        base.PlayerSpotted();
        AMonoBehaviourSingleton<GUIMgr>.Instance.KillerType = "Stuxnet";
    }
}
