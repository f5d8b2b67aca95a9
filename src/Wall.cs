/*
 * Adds its child count to GameManager's wallCount, then sends each child's collider bounds, min
 * and max in world space, to the player's compute shader. Children on the Window layer are passed
 * with the extra true flag.
 */
using UnityEngine;

public class Wall : MonoBehaviour
{
    void Start ()
    {
        AMonoBehaviourSingleton<GameManager>.Instance.wallCount += transform.childCount;


        Collider tempCollider;
        for (int i = 0; i < transform.childCount; ++i)
        {
            tempCollider = transform.GetChild(i).GetComponent<Collider>();

            if (transform.GetChild(i).gameObject.layer == LayerMask.NameToLayer("Window"))
            {
                AMonoBehaviourSingleton<GameManager>.Instance.Player.AddWallToComputeShader(tempCollider.bounds.min, tempCollider.bounds.max, true);
            }
            else
            {
                AMonoBehaviourSingleton<GameManager>.Instance.Player.AddWallToComputeShader(tempCollider.bounds.min, tempCollider.bounds.max);
            }
        }
    }
}
