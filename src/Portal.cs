/*
 * Holds a scene id, 3 by default, and how it is indexed.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{
    public enum SceneIndexType { SceneIDByName, SceneIDByBuildIndex }

    public SceneIndexType sceneIndexType = SceneIndexType.SceneIDByName;
    public int sceneId = 3;
}
