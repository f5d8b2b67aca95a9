/*
 * An enemy that runs the base spotting logic and records ZERT_Bot as the killer.
 */
using UnityEngine;

public class ZERT_Bot : Enemy
{
    protected override void PlayerSpotted()
    {
        base.PlayerSpotted();
        AMonoBehaviourSingleton<GUIMgr>.Instance.KillerType = "ZERT_Bot";
    }
}
