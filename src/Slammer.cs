/*
 * An enemy that sizes its SphereCollider to slowAuraRadius on Awake, exposes slowAuraPower, and
 * records Slammer as the killer when it spots the player.
 */
using UnityEngine;
using UnityEngine.AI;

public class Slammer : Enemy
{
    [SerializeField]
    private float slowAuraRadius = 10f;
    [SerializeField]
    private float slowAuraPower = 50f;

    public float SlowAuraPower
    {
        get { return slowAuraPower; }
    }

    private SphereCollider slowRadiusCollider;

    /// <summary>
    /// The base Awake is not called, so the NavMeshAgent is fetched here.
    /// </summary>
    protected override void Awake()
    {
        navigation = GetComponent<NavMeshAgent>();
        slowRadiusCollider = GetComponent<SphereCollider>();
        slowRadiusCollider.radius = slowAuraRadius;
    }

    protected override void PlayerSpotted()
    {
        base.PlayerSpotted();
        AMonoBehaviourSingleton<GUIMgr>.Instance.KillerType = "Slammer";
    }
}
