using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Quit confirmation menu that fades the main menu to black before closing the application.
/// </summary>
public class QuitUI : MonoBehaviour
{
    [SerializeField]
    GameObject continueBtnGO;
    [SerializeField]
    GameObject quitBtnGO;
    Image fadeoutImage;         // UI image to draw in front of the main menu's screen
    Color fadeoutImageColor;    // The color of the fadeout image
    bool cursorPlaced;          // Is cursor placed
    // Use this for initialization
    void Start()
    {
        // Requires an object tagged MainMenu with a child named FadeOut holding an Image, or Start
        // throws.
        fadeoutImage = GameObject.FindGameObjectWithTag("MainMenu")
            .transform.FindChild("FadeOut").GetComponent<Image>();  // Get fadout screen
        // The color is cached once, so the fade starts from the image's alpha at Start and keeps
        // rising across repeat quits.
        fadeoutImageColor = fadeoutImage.color;     // Get fadoutscreen color

        GetComponent<Canvas>().worldCamera
            = GUIMgr.Instance.UICamera;    // Get UI camera
    }

    /// <summary>
    /// In reactivation of this GO, this will cause the cursor to replace itself back
    /// </summary>
    void OnEnable()
     {
        // Cleared on each enable so Update selects the continue button again after reopening.
        cursorPlaced = false;   // Set cursor to not placed so Update knows it needs to place cursor
     }

    /// <summary>
    /// Places the cursor on the continue button once after enabling
    /// </summary>
    void Update()
    {
        // If cursor hasn't been placed yet
        if (!cursorPlaced)
        {
            // Special settings for the first button in the pause UI, ensuring it gets selected
            GUIMgr.Instance.GetEventSystem().SetSelectedGameObject(continueBtnGO);
            continueBtnGO.GetComponent<Button>().OnSelect(null);

            // Set cursor to appear after a button is selected
            GUIMgr.Instance.SetCursorPosition(continueBtnGO.transform.position, true);

            // Set cursor to placed so the function stops running
            cursorPlaced = true;
        }
    }

    /// <summary>
    /// Same effect as the resume button, for the quit menu
    /// </summary>
    public void Continue()
    {
        gameObject.SetActive(false);
        // Hands selection back to whichever pause button was last used.
        GUIMgr.Instance.GetEventSystem().SetSelectedGameObject(GUIMgr.Instance.LastSelectedGO);
    }

    /// <summary>
    /// Function bound to an event (click) on the quit button
    /// </summary>
    public void QuitGame()
    {
        GameManager.Instance.State = GameManager.GameState.Quit;    // Change GM to quitting state
        AudioService.Instance.PlayClip("Quit_sound", false);
        fadeoutImage.gameObject.SetActive(true);                    // Display fade out image
        GUIMgr.Instance.UICursor.gameObject.SetActive(false);    // Desactivate cursor
        // Only the canvas is disabled so this object and its running coroutine stay alive during
        // the fade.
        gameObject.GetComponent<Canvas>().enabled = false;          // Disable canvas to hide un-necessary UI components as the game fades out
        // Turning off the event system blocks further clicks, so the quit cannot be triggered
        // twice.
        GUIMgr.Instance.GetEventSystem().gameObject.SetActive(false);   // Disable the event system in the game so it doesn't mess with the main menu
        StartCoroutine(WaitBeforeQuit());
                                     // Start coroutine to do action before quit
    }


    /// <summary>
    /// Used for fadeout transition
    /// </summary>
    /// <returns></returns>
    IEnumerator WaitBeforeQuit()
    {
        // Do function as long as alpha value is below 1
        while (fadeoutImageColor.a <= 1f)
        {
            // Alpha rises by about 1 per 3.5 seconds, so a fade from 0 takes roughly 3.5 seconds.
            fadeoutImageColor.a += Time.deltaTime / 3.5f;  // Insert alpha color value
            yield return null;                              // Wait till next frame

            // The color is applied after the yield, so the last frame applies an alpha just above
            // 1.
            fadeoutImage.color = fadeoutImageColor;          // Set color
        }

        yield return new WaitForSeconds(1.5f);              // Wait 1.5 after frame so fadeout can go a bit further
        // Application.Quit has no effect in the editor, so the screen just stays faded there.
        Application.Quit();                                 // Quit main menu
    }
}
