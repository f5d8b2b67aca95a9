/// <summary>
/// Enemy behaviour states; Count comes last, so it equals four.
/// </summary>
public enum EnemyState
{
    Routine,
    Alert,
    FollowingSignature,
    PlayerSpotted,
    Count
}
