using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

/// <summary>
/// Description: Controls the win UI when the level is complete
/// </summary>
public class WinUI : MonoBehaviour
{
    [SerializeField]
    GameObject restartBtnGO;
    [SerializeField]
    GameObject titleGO;
    [SerializeField]
    GameObject TimeGO;
    [SerializeField]
    GameObject DateGO;
    Text titleText;// Level name display element
    Text timeText;// Time taken to complete the level display element
    Text dateText;// Time the user completed the level display element
    Timer timer;    // Game's timer
    bool cursorPlaced;  // Is cursor placed

    /// <summary>
    /// Text references are fetched in Awake so they exist before the first OnEnable fills them.
    /// </summary>
    void Awake()
    {
        // Get text referecnes
        titleText = titleGO.GetComponent<Text>();
        timeText = TimeGO.GetComponent<Text>();
        dateText = DateGO.GetComponent<Text>();

        // Get timer reference
        timer = GameManager.Instance.GetComponent<Timer>();

    }

    /// <summary>
    /// Fills the level name, elapsed time and finish date each time the win screen appears.
    /// </summary>
    void OnEnable()
    {
        cursorPlaced = false;   // Set cursor to not placed so Update knows it needs to place cursor

        // Insert level name
        titleText.text = SceneManager.GetActiveScene().name;

        // Insert time completed
        if (SceneManager.GetActiveScene().name == "PenTest")
        {
            // The PenTest scene has no timer, so no elapsed time is shown.
            timeText.text = "N/A";  // No time attribute to pen test level
        } else
        {
            // Elapsed seconds are split into minutes and zero-padded seconds, e.g. 125 seconds
            // becomes "2:05".
            timeText.text = ((int)((timer.StartTime - timer.TimeLeft) / 60)).ToString() + ":"
            + GetSecondsToText(timer.StartTime - timer.TimeLeft);   // Get time from timer object
        }

        // Insert time user finished
        dateText.text = DateTime.Now.ToString();
    }

    // Use this for initialization
    void Start()
    {
       
        GetComponent<Canvas>().worldCamera
            = GUIMgr.Instance.UICamera;    // Get UI camera
    }

    

    // Update is called once per frame
    void Update()
    {
        // If cursor hasn't been placed yet
        if (!cursorPlaced)
        {
            // Special settings for the first button in the pause UI, ensuring it gets selected
            GUIMgr.Instance.GetEventSystem().SetSelectedGameObject(restartBtnGO);
            restartBtnGO.GetComponent<Button>().OnSelect(null);

            // Set cursor to appear after a button is selected
            GUIMgr.Instance.SetCursorPosition(restartBtnGO.transform.position, false);

            // Set cursor to placed so the function stops running
            cursorPlaced = true;
        }
    }

    // Function that restarts the level
    public void RestartLevel()
    {
        // Reset bars
        GUIMgr.Instance.ResetSignatureBars();

        // Replaces game state to gameplay
        GameManager.Instance.State = GameManager.GameState.Gameplay;

        // Desactivates this component
        this.gameObject.SetActive(false);

        // Load active scene
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Used to convert a second time 
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    string GetSecondsToText(float value)
    {
        // Casting drops the fraction, so 59.9 seconds shows as 59.
        int secs = (int)(value % 60);
        string text = string.Empty;
        // Pads single digits so 7 seconds shows as "07".
        if (secs < 10) text += "0";
        text += secs.ToString();
        return text;
    }

}
