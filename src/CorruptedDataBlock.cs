/*
 * Tallies corrupted blocks in a static count, sizes each sphere trigger, lifts its render queue,
 * adds its collider to the player's absorbers, and zeroes the tally whenever a scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CorruptedDataBlock : MonoBehaviour
{
    static bool initialized;
    public static int count = 0;

    public AbsorbParameters absorbParameters;
    public float reductionSpeedRadius;

    void Start()
    {
        count++;

        GetComponent<SphereCollider>().radius = reductionSpeedRadius;

        GetComponent<MeshRenderer>().material.renderQueue = 4003;

        // Add collider to the player's absorbers
        GameManager.Instance.Player.AddAbsorberToRemains(GetComponent<Collider>());

        // The static flag lets only the first block to start add the reset handler, so later
        // blocks don't stack duplicate resets.
        if(!initialized)
        {
            SceneManager.sceneLoaded += (Scene scene, LoadSceneMode loadSceneMode) => { count = 0; };
            initialized = true;
        }
    }
}
