/*
 * Sends the UI camera's output into a screen-sized render texture shown on a RawImage under the
 * other camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetTextureScale : MonoBehaviour {

    Camera UIDisplayCamera;
    Camera PlayerOnTop;
    RenderTexture rt;
    RawImage ri;
    
    void Start()
    {
        rt = new RenderTexture(Screen.width, Screen.height, 24);
        // Child order is fixed: child 0 holds this camera and child 1 the UI camera.
        PlayerOnTop = transform.GetChild(0).GetComponent<Camera>();
        UIDisplayCamera = transform.GetChild(1).GetComponent<Camera>();
        ri = PlayerOnTop.transform.GetChild(0).GetChild(0).GetComponent<RawImage>();

        ri.texture = rt;
        UIDisplayCamera.targetTexture = rt;
    }

}
