/*
 * Drives the main menu and the in-game menus with Host clicks and input axes, and checks which
 * GUIMgr menus are active, what the EventSystem has selected, where the UI cursor stands, which
 * clips played, and how game state, time scale, mixer values and the timer respond. Tests of the
 * pause, options-from-pause and back-to-menu paths start the level first; the rest stay in the
 * menu scene after Host.Boot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static GameObject MenuObject(EMenuType type) { return GUIMgr.Instance.GetMenu(type).MenuInstanciated; }
    /// <summary>
    /// Throws when EventSystem.current is null, as it is after quitting.
    /// </summary>
    static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }
    static GameObject Named(string name) { return GameObject.Find(name); }
    static Vector3 CursorPosition { get { return GUIMgr.Instance.UICursor.transform.position; } }

    [Fact]
    public void LevelsButtonTogglesTheLevelMenuAndPutsTheCursorOnItsButton()
    {
        Host.Boot();

        // The first click opens the level menu with TutoBtn selected and, a second later, the
        // cursor within 0.01 of it; a second click closes it.
        Host.Click("LevelsBtn");
        Host.Seconds(1f);

        Assert.True(MenuObject(EMenuType.Level).activeSelf);
        Assert.Contains("clic_menu_sound", Host.Played);
        Assert.Same(Named("TutoBtn"), Selected);
        Assert.True(CursorPosition.Approximately(Named("TutoBtn").transform.position, 0.01f));

        Host.Click("LevelsBtn");
        Assert.False(MenuObject(EMenuType.Level).activeSelf);
    }

    [Fact]
    public void OptionsButtonOpensOptionsOnTheMusicSlider()
    {
        Host.Boot();

        Host.Click("OptionsBtn");

        GameObject options = MenuObject(EMenuType.Options);
        Assert.True(options.activeSelf);
        Assert.Same(options.transform.FindChild("Music").gameObject, Selected);
        // From the main menu the background sits left of center at width / 2.2: at 1920 pixels x
        // is about 872.7 rather than 960, while the pause path centers it. Screen.height / 2 is
        // integer division.
        Vector3 expected = GUIMgr.Instance.UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2.2f, Screen.height / 2, 1));
        Assert.Equal(expected, options.transform.FindChild("background").position);
    }

    [Fact]
    public void VolumeSliderSetsTheCategoryVolumeOnPlayingSources()
    {
        Host.Boot();
        Host.Click("OptionsBtn");
        Host.Played.Clear();

        // Setting the slider in code, with no click, changes the volume of music and effects
        // already playing and plays navigate_sound once.
        MenuObject(EMenuType.Options).GetComponentInChildren<Slider>().value = 7f;

        AudioSource music = System.Array.Find(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "Intruder");
        Assert.Equal(0.1f, music.volume, 4);
        Assert.Equal(new[] { "navigate_sound" }, Host.Played);
        AudioSource sfx = AudioService.Instance.GetAudioSource("navigate_sound");
        Assert.Equal(0.05f, sfx.volume, 4);
    }

    [Fact]
    public void CreditsShowUntilCancel()
    {
        Host.Boot();

        Host.Click("CreditsBtn");

        GameObject credits = GameObject.FindGameObjectWithTag("MainMenu").transform.FindChild("Credits").gameObject;
        Assert.True(credits.activeSelf);
        // While credits show, nothing is selected and the cursor is hidden; Cancel closes them
        // with go_back_sound and shows the cursor again.
        Assert.Null(Selected);
        Assert.False(GUIMgr.Instance.UICursor.gameObject.activeSelf);

        Host.Played.Clear();
        Host.Frames(1, ("Cancel", 1));

        Assert.False(credits.activeSelf);
        Assert.Contains("go_back_sound", Host.Played);
        Assert.True(GUIMgr.Instance.UICursor.gameObject.activeSelf);
    }

    [Fact]
    public void QuitMenuContinuesOrFadesOutAndQuits()
    {
        Host.Boot();
        Host.Click("QuitBtn");

        // QuitBtn is remembered so Continue can hand the selection back to it.
        Assert.Same(Named("QuitBtn"), GUIMgr.Instance.LastSelectedGO);
        Assert.True(MenuObject(EMenuType.Quit).activeSelf);
        Assert.Same(Named("ContinueBtn"), Selected);

        Host.Click("ContinueBtn");
        Assert.False(MenuObject(EMenuType.Quit).activeSelf);
        Assert.Same(Named("QuitBtn"), Selected);

        Host.Click("QuitBtn");
        // Quitting sets the Quit state, shows the fade, hides the cursor, disables the quit canvas
        // and removes the EventSystem, so no menu input is taken during the fade.
        Host.Click("QuitGameBtn");
        Image fade = GameObject.FindGameObjectWithTag("MainMenu").transform.FindChild("FadeOut").GetComponent<Image>();
        Assert.Equal(GameManager.GameState.Quit, GameManager.Instance.State);
        Assert.Contains("Quit_sound", Host.Played);
        Assert.True(fade.gameObject.activeSelf);
        Assert.False(GUIMgr.Instance.UICursor.gameObject.activeSelf);
        Assert.False(MenuObject(EMenuType.Quit).GetComponent<Canvas>().enabled);
        Assert.Null(EventSystem.current);

        // Three seconds in, the fade is mostly opaque and the quit is still pending; it is
        // requested by 5.2 s.
        Host.Seconds(3f);
        Assert.InRange(fade.color.a, 0.8f, 0.9f);
        Assert.False(Engine.QuitRequested);
        Host.Seconds(2.2f);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void SelectingAMainMenuButtonMovesTheCursorAndRemembersIt()
    {
        Host.Boot();
        Host.Played.Clear();

        // One frame of Horizontal at -1 moves the selection to LevelsBtn, records it and plays one
        // navigate_sound.
        Host.Frames(1, ("Horizontal", -1));

        Assert.Same(Named("LevelsBtn"), Selected);
        Assert.Same(Named("LevelsBtn"), GUIMgr.Instance.LastSelectedGO);
        Assert.Equal(new[] { "navigate_sound" }, Host.Played);
        // The cursor glides rather than jumps: after one frame it is closer to the button than
        // before, and after two seconds within 0.001.
        Vector3 start = CursorPosition;
        Host.Frames(1);
        Assert.True(Vector3.Distance(CursorPosition, Named("LevelsBtn").transform.position) < Vector3.Distance(start, Named("LevelsBtn").transform.position));
        Host.Seconds(2f);
        Assert.True(CursorPosition.Approximately(Named("LevelsBtn").transform.position, 0.001f));

        // Selecting OptionsBtn and then clearing the selection leaves OptionsBtn as last selected;
        // Cancel with nothing selected brings it back without a sound.
        EventSystem.current.SetSelectedGameObject(Named("OptionsBtn"));
        EventSystem.current.SetSelectedGameObject(null);
        Host.Played.Clear();
        Host.Frames(1, ("Cancel", 1));
        Assert.Same(Named("OptionsBtn"), Selected);
        Assert.Empty(Host.Played);
    }

    [Fact]
    public void LevelButtonLoadsTheLevelIntoGameplay()
    {
        Host.Boot();
        Host.Click("LevelsBtn");
        Host.Click("TutoBtn");

        // The level button turns itself off and the camera animator gets EnterGame; the scene is
        // still Menus at 0.9 s and the level by 1.1 s.
        Assert.False(Named("TutoBtn").GetComponent<Button>().enabled);
        Assert.True(Camera.main.GetComponent<Animator>().GetBool("EnterGame"));
        Host.Seconds(0.9f);
        Assert.Equal("Menus", SceneManager.GetActiveScene().name);
        Host.Seconds(0.2f);

        Assert.Equal(Scenes.Level, SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
        // The menu music Intruder stops and the level's looping clockwise track plays.
        Assert.False(AudioService.Instance.GetAudioSource("Intruder").isPlaying);
        AudioSource music = AudioService.Instance.GetAudioSource("clockwise", true);
        Assert.True(music.isPlaying && music.loop);
        Player player = GameManager.Instance.Player;
        Assert.Single(Object.FindObjectsOfType<Player>());
        Assert.Same(player.transform, Camera.main.GetComponent<CameraBehaviour>().Target);
        Assert.True(GameObject.FindGameObjectWithTag("SignatureBars") != null);
        Assert.False(MenuObject(EMenuType.Pause).activeSelf);
        Assert.False(MenuObject(EMenuType.Level).activeSelf);
        Assert.False(GUIMgr.Instance.UICursor.gameObject.activeSelf);
        // In gameplay, Options has Pause as its parent menu, so Cancel from options goes back to
        // pause.
        Assert.Equal(EMenuType.Pause, GUIMgr.Instance.GetMenu(EMenuType.Options).parentMenuType);
        float left = GameManager.Instance.GetComponent<Timer>().TimeLeft;
        Host.Seconds(1f);
        Assert.True(GameManager.Instance.GetComponent<Timer>().TimeLeft < left);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PauseStopsTheGameUntilResumed()
    {
        Host.Boot();
        Host.StartLevel();
        // ChargingVol is raised to 0 first, so the -80 read below shows pausing muted it.
        AudioService.Instance.SoundMixer.SetFloat("ChargingVol", 0);
        Timer timer = GameManager.Instance.GetComponent<Timer>();

        Host.Frames(1, ("Pause", 1));

        float left = timer.TimeLeft, value;
        Assert.True(MenuObject(EMenuType.Pause).activeSelf);
        Assert.Equal(GameManager.GameState.Pause, GameManager.Instance.State);
        Assert.Contains("pause_sound", Host.Played);
        AudioService.Instance.SoundMixer.GetFloat("ChargingVol", out value);
        Assert.Equal(-80f, value);
        AudioService.Instance.SoundMixer.GetFloat("MusicIGVol", out value);
        Assert.Equal(-10f, value);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GUIMgr.Instance.UICursor.gameObject.activeSelf);
        Host.Frames(2);
        Assert.Same(Named("ResumeBtn"), Selected);
        Assert.Equal(left, timer.TimeLeft);

        // Pressing Pause again resumes; so do ResumeBtn and Cancel from the pause menu.
        Host.Frames(1, ("Pause", 1));
        Assert.False(MenuObject(EMenuType.Pause).activeSelf);
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
        Assert.Equal(1f, Time.timeScale);

        Host.Frames(1, ("Pause", 1));
        Host.Click("ResumeBtn");
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
        Host.Frames(1, ("Pause", 1));
        Host.Frames(1, ("Cancel", 1));
        Assert.False(MenuObject(EMenuType.Pause).activeSelf);
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
    }

    [Fact]
    public void OptionsFromPauseReturnToPauseOnCancel()
    {
        Host.Boot();
        Host.StartLevel();
        Host.Frames(1, ("Pause", 1));

        Host.Click("PauseOptionsBtn");

        GameObject options = MenuObject(EMenuType.Options);
        Assert.True(options.activeSelf);
        Assert.False(MenuObject(EMenuType.Pause).activeSelf);
        Assert.False(GUIMgr.Instance.UICursor.gameObject.activeSelf);
        // From pause the background is centered, unlike the main menu's width / 2.2; both
        // divisions by 2 here are integer.
        Assert.Equal(GUIMgr.Instance.UICamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 1)), options.transform.FindChild("background").position);

        Host.Played.Clear();
        // Cancel returns to the pause menu with the state still Pause, not to gameplay.
        Host.Frames(1, ("Cancel", 1));

        Assert.Contains("go_back_sound", Host.Played);
        Assert.False(options.activeSelf);
        Assert.True(MenuObject(EMenuType.Pause).activeSelf);
        Assert.Equal(GameManager.GameState.Pause, GameManager.Instance.State);
    }

    [Fact]
    public void BackToTheMainMenuHidesTheGameAndAStartShowsTheSamePlayer()
    {
        Host.Boot();
        Host.StartLevel();
        Player player = GameManager.Instance.Player;
        // Bars are reset before one is set to 0.5, so the return to 1 below comes from leaving the
        // level.
        GUIMgr.Instance.ResetSignatureBars();
        GameObject.FindGameObjectWithTag("SignatureBars").transform.GetChild(1).GetChild(0).GetComponent<Image>().fillAmount = 0.5f;
        // The Image is kept now because, back in the menu, no SignatureBars object is found by
        // tag.
        Image bar = GameObject.FindGameObjectWithTag("SignatureBars").transform.GetChild(1).GetChild(0).GetComponent<Image>();
        Host.Frames(1, ("Pause", 1));

        Host.Click("BackToMenuBtn");
        Host.Frames(1);

        Assert.Equal("Menus", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GameState.Menu, GameManager.Instance.State);
        // Leaving deactivates the player and its ability without destroying them, so the next
        // StartLevel brings back the same instance and only one exists.
        Assert.False(player.gameObject.activeSelf);
        Assert.False(player.GetAbility.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1f, bar.fillAmount);
        Assert.False(MenuObject(EMenuType.Pause).activeSelf);
        Assert.Null(GameObject.FindGameObjectWithTag("SignatureBars"));
        Assert.True(GUIMgr.Instance.UICursor.gameObject.activeSelf);
        Assert.Equal(EMenuType.NULL, GUIMgr.Instance.GetMenu(EMenuType.Options).parentMenuType);
        float left = GameManager.Instance.GetComponent<Timer>().TimeLeft;
        Host.Seconds(1f);
        Assert.Equal(left, GameManager.Instance.GetComponent<Timer>().TimeLeft);

        Host.StartLevel();
        Assert.Same(player, GameManager.Instance.Player);
        Assert.True(player.gameObject.activeSelf);
        Assert.Single(Object.FindObjectsOfType<Player>());
    }

    [Fact]
    public void UKeyTogglesTheCursorLock()
    {
        Host.Boot();
        // Boot leaves the cursor locked; each frame of U toggles between Locked and None.
        Assert.Equal(CursorLockMode.Locked, UnityEngine.Cursor.lockState);

        Host.Frames(1, ("U", 1));
        Assert.Equal(CursorLockMode.None, UnityEngine.Cursor.lockState);
        Host.Frames(1, ("U", 1));
        Assert.Equal(CursorLockMode.Locked, UnityEngine.Cursor.lockState);
    }
}
