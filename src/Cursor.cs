/*
 * Puts the cursor on the canvas that its parent holds, and binds that canvas to the GUI manager's
 * UI camera. It centres the cursor on screen at start, and centres it again each time the game
 * manager reports the Menu state.
 */
using UnityEngine;

public class Cursor : MonoBehaviour
{
    public float moveCursorSpeed = 10f;

    void Start()
    {
        transform.parent.GetComponent<Canvas>().worldCamera = AMonoBehaviourSingleton<GUIMgr>.Instance.UICamera;
        // The point is the screen centre at a distance of 1 in front of the UI camera. Integer
        // division drops the half pixel, so a width of 1081 gives x 540.
        transform.position = AMonoBehaviourSingleton<GUIMgr>.Instance.UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 1));
        AMonoBehaviourSingleton<GameManager>.Instance.OnStateUpdate += delegate (int state)
        {
            if (state == (int)GameManager.GameState.Menu)
                transform.position = AMonoBehaviourSingleton<GUIMgr>.Instance.UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 1));
        };
    }
}
