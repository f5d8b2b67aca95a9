/*
 * Binds this canvas to the camera on the object tagged UIDisplayCamera when it starts.
 */
using UnityEngine;

public class HUD : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        transform.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("UIDisplayCamera").GetComponent<Camera>();
    }
}
