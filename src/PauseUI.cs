using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pause menu controller that restores the last selected button and places the UI cursor on it once
/// per enable.
/// </summary>
public class PauseUI : MonoBehaviour
{
    [SerializeField]
    GameObject resumeBtnGO;
    [SerializeField]
    GameObject optionsBtnGO;
    GameManager.GameState lastState;
    bool cursorPlaced;

    /// <summary>
    /// Listeners are added once here, so re-enabling the menu never stacks duplicate handlers.
    /// </summary>
    void Start()
    {
        GetComponent<Canvas>().worldCamera
            = GameObject.FindGameObjectWithTag("UIDisplayCamera").
            GetComponent<Camera>();    // Get UI display camera

        // Let's bind a function to every button in the Pause UI menu
        resumeBtnGO.GetComponent<Button>().onClick.AddListener(
           () => {
               GUIMgr.Instance.InverseDisplayState(EMenuType.Pause);        // Pause UI to false because game is meant to resume
               GameManager.Instance.State = GameManager.GameState.Gameplay; // Restore gameplay state
               GUIMgr.Instance.LastSelectedGO = resumeBtnGO;
           }
        );

        // Map options button
        Button optionsBtn = optionsBtnGO.GetComponent<Button>();
        optionsBtn.onClick.AddListener(
           () => {
               // The pause menu is hidden but the game state stays paused while options are shown.
               GUIMgr.Instance.InverseDisplayState(EMenuType.Pause);    // Options menu is still paused, don't restore gamestate
               GUIMgr.Instance.UICursor.gameObject.SetActive(false);    // Desactivate cursor
               GUIMgr.Instance.InverseDisplayState(EMenuType.Options);  // Display options menu
               GUIMgr.Instance.LastSelectedGO = optionsBtnGO;
           }
        );
    }

    /// <summary>
    /// Runs on every reopen, so selection, cursor and mute are reapplied each time the menu
    /// appears.
    /// </summary>
    void OnEnable()
    {
        // If the last selected GO is null, set to default
        if (GUIMgr.Instance.LastSelectedGO == null)
        {
            GUIMgr.Instance.LastSelectedGO = resumeBtnGO;
        }

        GUIMgr.Instance.UICursor.gameObject.SetActive(true);    // Active cursor


        // -80 dB mutes the charging loop so it is not heard while paused.
        AudioService.Instance.SoundMixer.SetFloat("ChargingVol", -80);  // Set charging volume to min

        // Placement waits for Update so the event system and buttons are active before selection.
        cursorPlaced = false;   // Set cursor to not placed so Update knows it needs to place cursor

    }



    void Update()
    {
        // Cancel resets the selection to the resume button
        if (Input.GetButtonDown("Cancel"))
        {
            GUIMgr.Instance.LastSelectedGO = resumeBtnGO;
        }

        // If cursor hasn't been placed yet
        if (!cursorPlaced)
        {
            // Special settings for the first button in the pause UI, ensuring it gets selected
            GUIMgr.Instance.GetEventSystem().SetSelectedGameObject(GUIMgr.Instance.LastSelectedGO);
            // OnSelect is called directly so the button shows its highlighted look even if the
            // event system already had it selected.
            GUIMgr.Instance.LastSelectedGO.GetComponent<Button>().OnSelect(null);

            // Set cursor to appear after a button is selected
            GUIMgr.Instance.SetCursorPosition(GUIMgr.Instance.LastSelectedGO.transform.position, false);

            // Set cursor to placed so the function stops running
            cursorPlaced = true;
        }
    }
}
