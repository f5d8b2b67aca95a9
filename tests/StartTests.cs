/*
 * Checks the start sequence: a full boot ends in the menu with its two sounds and no errors, the
 * splash hands over to the menu by itself between 2.5 and 3.5 seconds, and a Pause press skips it
 * at once and stops the startup sound.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootReachesTheMainMenu()
    {
        Host.Boot();

        Assert.Equal("Menus", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GameState.Menu, GameManager.Instance.State);
        Assert.Equal(new[] { "Startup_sound", "Intruder" }, Host.Played);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheSplashEndsByItself()
    {
        Host.Start();
        Engine.LoadFirstScene();
        Host.Seconds(2.5f);
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);

        Host.Seconds(1f);

        Assert.Equal("Menus", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PauseSkipsTheSplashAtOnce()
    {
        Host.Start();
        Engine.LoadFirstScene();
        Host.Frames(2);

        Host.Frames(1, ("Pause", 1));

        Assert.Equal("Menus", SceneManager.GetActiveScene().name);
        Assert.False(System.Array.Find(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "Startup_sound").isPlaying);
    }
}
