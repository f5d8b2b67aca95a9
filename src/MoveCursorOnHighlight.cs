/*
 * When this selectable is selected, it moves the GUI manager's cursor to its RectTransform
 * position. If it is tagged MainMenuBtn, it also stores the event system's current selection as
 * LastSelectedGO. The select sound plays unless Cancel was pressed this frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MoveCursorOnHighlight : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        if (gameObject.tag == "MainMenuBtn")
            AMonoBehaviourSingleton<GUIMgr>.Instance.LastSelectedGO = AMonoBehaviourSingleton<GUIMgr>.Instance.GetEventSystem().currentSelectedGameObject;
        UpdateCursorPosition();
        if (Input.GetButtonDown("Cancel"))
            return;
        AMonoBehaviourSingleton<AudioService>.Instance.PlayOnSelectSound();
    }

    private void UpdateCursorPosition()
    {
        AMonoBehaviourSingleton<GUIMgr>.Instance.SetCursorPosition(GetComponent<RectTransform>().position, true);
    }
}
