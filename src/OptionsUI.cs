/*
 * Binds the options canvas to the UIDisplayCamera and selects and highlights the music slider each
 * time the menu opens. Every frame, it moves the child named background to the screen centre while
 * paused, or a little left of centre while in the Menu state.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsUI : MonoBehaviour
{
    [SerializeField]
    private GameObject musicGO;
    private Slider musicSlider;

    void Start()
    {
        transform.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("UIDisplayCamera").GetComponent<Camera>();
    }

    void OnEnable()
    {
        AMonoBehaviourSingleton<GUIMgr>.Instance.GetEventSystem().SetSelectedGameObject(musicGO);
        musicSlider = musicGO.GetComponent<Slider>();
        musicSlider.OnSelect(null);
    }

    void Update()
    {
        // In other states the background keeps its last position.
        if (AMonoBehaviourSingleton<GameManager>.Instance.State == GameManager.GameState.Pause)
        {
            transform.FindChild("background").GetComponent<RectTransform>().position = 
                AMonoBehaviourSingleton<GUIMgr>.Instance.UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 1));
        }
        else if (AMonoBehaviourSingleton<GameManager>.Instance.State == GameManager.GameState.Menu)
            transform.FindChild("background").GetComponent<RectTransform>().position = 
                AMonoBehaviourSingleton<GUIMgr>.Instance.UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2.2f, Screen.height / 2, 1));
    }
}
