/// <summary>
/// Player movement states; Signature casts them to int to choose thickness.
/// </summary>
public enum PlayerState
{
    Walking,
    Running
}
