/*
 * At start, binds the level menu canvas to the GUI manager's UI camera. Each time the menu opens,
 * its first Update selects and highlights the tuto button through the GUI manager's event system
 * and moves the cursor onto it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelMenuUI : MonoBehaviour
{
    [SerializeField]
    private GameObject tutoBtnGO;

    private bool cursorPlaced = false;

    // Use this for initialization
    void Start()
    {
        transform.GetComponent<Canvas>().worldCamera = AMonoBehaviourSingleton<GUIMgr>.Instance.UICamera;
    }

    void OnEnable()
    {
        cursorPlaced = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (!cursorPlaced)
        {
            AMonoBehaviourSingleton<GUIMgr>.Instance.GetEventSystem().SetSelectedGameObject(tutoBtnGO);
            tutoBtnGO.GetComponent<Button>().OnSelect(null);
            AMonoBehaviourSingleton<GUIMgr>.Instance.SetCursorPosition(tutoBtnGO.transform.position, true);
            cursorPlaced = true;
        }
    }
}
