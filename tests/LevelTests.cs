/*
 * Plays whole level scenarios: each test boots the game through Host.Boot, optionally placing
 * extra pieces in a callback, starts the level, drives input axes for some frames or seconds and
 * asserts on GameManager state, the Timer, menus, played clip names and data read back from
 * Remains. Host.Played keeps clip names across a scenario, so tests clear it before a step whose
 * sounds they count exactly. Some tests boot a second time with PenTest to check that the same
 * event takes another path there.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelTests
{
    static Player Player { get { return Kit.Player; } }
    static Timer Timer { get { return GameManager.Instance.GetComponent<Timer>(); } }
    static GameObject MenuObject(EMenuType type) { return GUIMgr.Instance.GetMenu(type).MenuInstanciated; }
    /// <summary>
    /// GameObject.Find only sees active objects, so the named text must be showing.
    /// </summary>
    static string TextOf(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    [Fact]
    public void CollectiblesMustAllBeTakenBeforeTheExitEndsTheLevel()
    {
        Host.Boot(() =>
        {
            // The scene brings its own collectible, as the count of 2 below shows; this one sits
            // further along at z = 13.
            GameObject second = Kit.Piece("Collectible", new Vector3(0, 1, 13), "Collectible");
            Kit.Trigger<SphereCollider>(second, Vector3.one);
            second.AddComponent<Collectible>();
        });
        Host.StartLevel();
        Assert.Equal(2, GameManager.Instance.NbCollectibles);

        // After 2.6 s with Vertical at 1 the scene's collectible is taken, and the exit, reached
        // with one left, answers with door_without_files and leaves the game in Gameplay.
        Host.Seconds(2.6f, ("Vertical", 1));
        Assert.Equal(1, GameManager.Instance.NbCollectibles);
        Assert.Contains("collectibles", Host.Played);
        Assert.Single(GameObject.FindGameObjectsWithTag("Collectible"));
        Assert.DoesNotContain("door", Host.Played);
        Assert.Contains("door_without_files", Host.Played);
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);

        // One more second forward takes the second collectible; walking back then reaches the exit
        // with none left, so door plays and the level ends in GameOver.
        Host.Seconds(1f, ("Vertical", 1));
        Assert.Equal(0, GameManager.Instance.NbCollectibles);
        Host.Seconds(1f, ("Vertical", -1));
        Assert.Contains("door", Host.Played);
        Assert.Equal(GameManager.GameState.GameOver, GameManager.Instance.State);
    }

    [Fact]
    public void WinningShowsTheLevelAndTimeAndRestarts()
    {
        Host.Boot();
        Host.StartLevel();
        // Two seconds of play make the win time read 0:02, minutes and seconds.
        Host.Seconds(2f);
        // Emptied here so the restart can be seen refilling it to 1.
        Kit.Bar(1).fillAmount = 0;
        int loads = 0;
        SceneManager.sceneLoaded += (scene, mode) => loads++;

        GameManager.Instance.LevelDone();
        Host.Frames(2);

        Assert.Equal(GameManager.GameState.GameOver, GameManager.Instance.State);
        Assert.True(MenuObject(EMenuType.Win).activeSelf);
        Assert.Equal(Scenes.Level, TextOf("WinTitle"));
        Assert.Equal("0:02", TextOf("WinTime"));
        // The date text is parsed with the current culture and must lie within a minute of now.
        Assert.True(DateTime.Now - DateTime.Parse(TextOf("WinDate")) < TimeSpan.FromMinutes(1));
        GameObject restart = GameObject.Find("WinRestartBtn");
        Assert.Same(restart, EventSystem.current.currentSelectedGameObject);
        // The cursor sits exactly on the selected restart button, not just near it.
        Assert.Equal(restart.transform.position, GUIMgr.Instance.UICursor.transform.position);

        Host.Click("WinRestartBtn");
        Assert.Equal(1, loads);
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
        Assert.False(MenuObject(EMenuType.Win).activeSelf);
        Assert.Equal(1f, Kit.Bar(1).fillAmount);

        // Under PenTest the same win shows N/A instead of a time.
        Host.Boot(null, "PenTest");
        Host.StartLevel();
        GameManager.Instance.LevelDone();
        Host.Frames(1);
        Assert.Equal("N/A", TextOf("WinTime"));
    }

    [Fact]
    public void DyingStopsTheGameAndShowsTheDeathMenuAfterThreeSeconds()
    {
        Host.Boot();
        // Called from the menu, GameOver leaves the state at Menu.
        GameManager.Instance.GameOver();
        Assert.Equal(GameManager.GameState.Menu, GameManager.Instance.State);
        Host.StartLevel();
        // Signature, then Fire with Absorb for 0.3 s, so charging and absorbing have started when
        // death comes; the asserts below check they stopped.
        Host.Frames(1, ("Signature", 1));
        Host.Seconds(0.3f, ("Fire", 1), ("Absorb", 1));
        Material tint = Player.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material;
        GUIMgr.Instance.KillerType = "ZERT_Bot";
        // Cleared so death_sound is shown to be the one clip the GameOver call plays.
        Host.Played.Clear();

        GameManager.Instance.GameOver();

        // Timer and bar values at death; a second later both must be unchanged, so they freeze on
        // GameOver.
        float left = Timer.TimeLeft, bar = Kit.Bar(1).fillAmount, volume;
        Assert.Equal(GameManager.GameState.GameOver, GameManager.Instance.State);
        Assert.Equal(0f, Player.GetAbility.DosageSonar.sonarAngle.ViewAngle);
        Assert.False(AudioService.Instance.GetAudioSource("charging_sound").isPlaying);
        Assert.False(AudioService.Instance.GetAudioSource("absorb").isPlaying);
        AudioService.Instance.SoundMixer.GetFloat("MusicIGVol", out volume);
        Assert.Equal(-10f, volume);
        Assert.Equal(new[] { "death_sound" }, Host.Played);
        Assert.Equal(-3f, Player.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().main.gravityModifier.constant);

        Host.Seconds(1f);
        Assert.Equal(left, Timer.TimeLeft);
        Assert.Equal(bar, Kit.Bar(1).fillAmount);
        // One second in, the tint alpha is partway through its fade, between 0.55 and 0.65.
        Assert.InRange(tint.GetColor("_TintColor").a, 0.55f, 0.65f);
        Assert.False(MenuObject(EMenuType.Death).activeSelf);
        // With time scale at 0 the death menu still opens 3.1 s after death, so the three-second
        // delay does not run on scaled time.
        Time.timeScale = 0;
        Host.Seconds(2.1f);
        Assert.True(MenuObject(EMenuType.Death).activeSelf);
        Assert.True(GUIMgr.Instance.UICursor.gameObject.activeSelf);
        Assert.Equal("Killed by ZERT_Bot", TextOf("DeathKind"));
        Assert.Equal(Scenes.Level, TextOf("DeathTitle"));
        Assert.Same(GameObject.Find("RestartBtn"), EventSystem.current.currentSelectedGameObject);
        Time.timeScale = 1;
        Host.Seconds(2f);
        Assert.Equal(0f, tint.GetColor("_TintColor").a);

        Host.Click("RestartBtn");
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
        Assert.False(MenuObject(EMenuType.Death).activeSelf);
        Assert.Equal(1f, tint.GetColor("_TintColor").a);
    }

    [Fact]
    public void TheTimerCountsDownInGameplayAndEndsTheGameAtZero()
    {
        Host.Boot();
        Host.StartLevel();
        float start = Timer.TimeLeft;
        Host.Seconds(1f);
        Assert.Equal(start - 1f, Timer.TimeLeft, 1);

        // One frame of TimerSwitch toggles a lock: a second of play then leaves the time
        // unchanged, and a second press lets it run again.
        Host.Frames(1, ("TimerSwitch", 1));
        float locked = Timer.TimeLeft;
        Host.Seconds(1f);
        Assert.Equal(locked, Timer.TimeLeft);
        Host.Frames(1, ("TimerSwitch", 1));
        Host.Seconds(0.5f);
        Assert.True(Timer.TimeLeft < locked);

        // With the private timer at 0.5, 0.6 s passes zero; TimeLeft stops at 0, the game ends and
        // Timer is named as the killer.
        Host.Set(Timer, "timer", 0.5f);
        Host.Seconds(0.6f);
        Assert.Equal(0f, Timer.TimeLeft);
        Assert.Equal(GameManager.GameState.GameOver, GameManager.Instance.State);
        Assert.Equal("Timer", GUIMgr.Instance.KillerType);

        // Under PenTest the timer running out leaves the game in Gameplay.
        Host.Boot(null, "PenTest");
        Host.StartLevel();
        Host.Set(Timer, "timer", 0.5f);
        Host.Seconds(0.6f);
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
    }

    static Door BuildDoor(params OpeningItem[] items)
    {
        GameObject door = Kit.Piece("Door", new Vector3(0, 1, 20));
        for (int i = 0; i < 2; i++)
        {
            GameObject half = new GameObject("Half" + i);
            half.transform.SetParent(door.transform, false);
            half.AddComponent<BoxCollider>();
        }
        Door d = door.AddComponent<Door>();
        // Entries may be null: the plate and laser test passes one and the door still opens.
        Host.Set(d, "openingItems", items);
        return d;
    }

    [Fact]
    public void APlateAndALaserTogetherOpenTheDoor()
    {
        // Kept to compare by reference: the plate must switch its renderer to this very material.
        Material activated = new Material(null);
        Host.Boot(() =>
        {
            GameObject plate = Kit.Piece("Plate", new Vector3(3, 0, 0));
            Kit.Trigger<BoxCollider>(plate, new Vector3(1, 0.5f, 1));
            plate.AddComponent<MeshRenderer>().material = new Material(null);
            GameObject line = Kit.Piece("Line", new Vector3(3, 0, 3));
            line.AddComponent<MeshRenderer>().material = new Material(null);
            PressurePlate p = plate.AddComponent<PressurePlate>();
            Host.Set(p, "activatedMaterial", activated);
            Host.Set(p, "lineConnect", line);
            Host.Set(p, "discoverSpeed", 2f);
            GameObject laser = Kit.Piece("Laser", new Vector3(-3, 1, 0));
            Kit.Trigger<CapsuleCollider>(laser, Vector3.one);
            Host.Set(laser.AddComponent<Laser>(), "flashingTime", 0.4f);
            BuildDoor(p, laser.GetComponent<Laser>(), null);
        });
        Host.StartLevel();
        Door door = GameObject.Find("Door").GetComponent<Door>();
        Assert.True(door.transform.GetChild(0).GetComponent<Collider>().enabled);

        // 0.6 s of Horizontal at 1 puts the player on the plate at x = 3: it sinks to y = -0.1,
        // its line is partly revealed, and the door, with one item on, stays shut.
        Host.Seconds(0.6f, ("Horizontal", 1));
        GameObject plate = GameObject.Find("Plate");
        Assert.Contains("plaque_de_pression", Host.Played);
        Assert.True(plate.GetComponent<PressurePlate>().IsOn);
        Assert.Same(activated, plate.GetComponent<Renderer>().material);
        Assert.Equal(-0.1f, plate.transform.position.y, 4);
        Assert.InRange(GameObject.Find("Line").GetComponent<Renderer>().material.GetFloat("_Amount"), 0.1f, 0.99f);
        Assert.False(door.IsOpened);

        Laser laser = GameObject.Find("Laser").GetComponent<Laser>();
        // Walks left toward the laser at x = -3 until it is on, for at most 120 frames.
        for (int i = 0; i < 120 && !laser.IsOn; i++) Host.Frames(1, ("Horizontal", -1));
        System.Collections.IList lasers = Host.Get<System.Collections.IList>(Kit.Player.GetAbility.GetComponent<Remains>(), "laserData");
        // draw is read from element 0 of the private laserData list; its change within 0.1 s shows
        // the beam blinking, and after 1.5 s it settles on 1.
        Func<object> draw = () => lasers[0].GetType().GetField("draw").GetValue(lasers[0]);
        object flash = draw();
        Host.Seconds(0.1f, ("Horizontal", -1));
        Assert.NotEqual(flash, draw());
        Host.Seconds(1.5f, ("Horizontal", -1));
        Assert.Equal(1, Convert.ToInt32(draw()));
        Assert.True(laser.IsOn);
        Assert.True(door.IsOpened);
        Assert.False(door.transform.GetChild(0).GetComponent<Collider>().enabled);
        Assert.False(door.transform.GetChild(1).GetComponent<Collider>().enabled);

        // Walking off the laser and back leaves it off, yet the door stays open once opened.
        Host.Seconds(1.6f, ("Horizontal", 1));
        Host.Seconds(1.6f, ("Horizontal", -1));
        Assert.False(laser.IsOn);
        Assert.True(door.IsOpened);
    }

    [Fact]
    public void ASecurityLaserSpawnsBlinksAndSendsItsGuards()
    {
        Host.Boot(() =>
        {
            Enemy guard = Kit.Guard<ZERT_Bot>(new Vector3(-15, 1, -15), 10, 1);
            GameObject laser = Kit.Piece("SecurityLaser", new Vector3(3, 1, 0));
            Kit.Trigger<CapsuleCollider>(laser, Vector3.one);
            SecurityLaser s = laser.AddComponent<SecurityLaser>();
            Host.Set(s, "timeBeforeSpawn", 1f);
            // timeBeforeSpawn and activeRate of 1 make the beam appear after one second and then
            // toggle every second, as the asserts below step through.
            Host.Set(s, "activeRate", 1f);
            Host.Set(s, "flashingTime", 0.4f);
            Host.Set(s, "enemyTab", new[] { guard });
        });
        Host.StartLevel();
        Collider beam = GameObject.Find("SecurityLaser").GetComponent<Collider>();
        Enemy guard = GameObject.Find("ZERT_Bot").GetComponent<Enemy>();
        Assert.False(beam.enabled);
        Host.Seconds(1f);
        Assert.True(beam.enabled);
        // The beam is drawn through element 0 of the GPU laser buffer, read back through Kit.
        Assert.Equal(1, Convert.ToInt32(Kit.BufferField("laserBuffer", "LaserData", 0, "draw")));
        Host.Seconds(1f);
        Assert.False(beam.enabled);
        Host.Seconds(1f);
        Assert.True(beam.enabled);

        // Walking right into the beam at x = 3 plays laser_sound and sends the guard to the
        // laser's own position.
        Host.Seconds(0.8f, ("Horizontal", 1));
        Assert.Contains("laser_sound", Host.Played);
        Assert.True(beam.GetComponent<SecurityLaser>().IsOn);
        Assert.Equal(beam.transform.position, guard.Navigation.destination);

        // Tripped again when it comes back on, with the guard still on its way: it blinks, ends
        // drawn, and the guard still goes back where it was going once it has come.
        Host.Seconds(1.7f);
        Assert.Equal(2, Host.Played.FindAll(clip => clip == "laser_sound").Count);
        Assert.True(beam.enabled);
        Assert.Equal(1, Convert.ToInt32(Kit.BufferField("laserBuffer", "LaserData", 0, "draw")));
        Host.Seconds(1.5f, ("Horizontal", 1));
        // Until gives the guard up to 15 s to head back to its start; Unity's Vector3 == compares
        // within a small tolerance.
        Assert.True(Host.Until(() => guard.Navigation.destination == new Vector3(-15, 1, -15), 15f));
    }

    [Fact]
    public void APortalLoadsItsSceneInGameplay()
    {
        Host.Boot(() =>
        {
            GameObject portal = Kit.Piece("Portal", new Vector3(3, 1, 0), "Portal");
            Kit.Trigger<BoxCollider>(portal, Vector3.one);
            portal.AddComponent<Portal>().sceneId = 3;
        });
        Host.StartLevel();
        int loads = 0;
        // Counts loads from here; the loop below steps right a frame at a time until one occurs,
        // bounded by the Played count.
        SceneManager.sceneLoaded += (scene, mode) => loads++;

        while (loads == 0 && Host.Played.Count < 1000) Host.Frames(1, ("Horizontal", 1));

        Assert.Equal(1, loads);
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(GameManager.GameState.Gameplay, GameManager.Instance.State);
        Assert.Equal(new Vector3(0, 1, 0), Player.transform.position);
    }

    [Fact]
    public void ATutorialTriggerTypesItsTextsAndHoldsTheCamera()
    {
        Host.Boot(() =>
        {
            GameObject tuto = Kit.Piece("Tuto", new Vector3(3, 1, 0), "TutoTrigger", "TutoTrigger");
            Kit.Trigger<BoxCollider>(tuto, new Vector3(2, 2, 2));
            // Each text child carries a TextMesh and a press child whose renderer is later seen
            // blinking.
            foreach (string text in new[] { "Hi", "Go" })
            {
                GameObject child = new GameObject(text);
                child.transform.SetParent(tuto.transform, false);
                child.AddComponent<TextMesh>().text = text;
                GameObject press = new GameObject("press");
                press.transform.SetParent(child.transform, false);
                press.AddComponent<MeshRenderer>();
            }
            TutoTrigger t = tuto.AddComponent<TutoTrigger>();
            Host.Set(t, "timeBeforeWriting", 0.5f);
            Host.Set(t, "timeBetweenLetters", 0.2f);
            Host.Set(t, "timeBeforeDisapear", 1f);
        });
        Host.StartLevel();
        CameraBehaviour cam = Camera.main.GetComponent<CameraBehaviour>();
        Transform tuto = GameObject.Find("Tuto").transform;
        TextMesh first = tuto.GetChild(0).GetComponent<TextMesh>(), second = tuto.GetChild(1).GetComponent<TextMesh>();
        Assert.Null(first.text);

        // Entering the trigger makes it the camera target; after 0.5 s letters come one per 0.2 s,
        // so H, then Hi.
        Host.Seconds(0.5f, ("Horizontal", 1));
        Assert.Same(tuto, cam.Target);
        Assert.True(Host.Until(() => first.text == "H", 1f));
        Host.Seconds(0.2f);
        Assert.Equal("Hi", first.text);
        Renderer press = tuto.GetChild(0).GetChild(0).GetComponent<Renderer>();
        bool blink = press.enabled;
        Host.Seconds(1f);
        // Within a second the press prompt has toggled, and the camera follows with a slerp
        // multiplier of 0.1.
        Assert.NotEqual(blink, press.enabled);
        Assert.Equal(0.1f, cam.SlerpMultiplier, 3);

        // Holding Run a frame at a time clears the first text within 1.1 s; the second is then
        // typed and cleared the same way.
        Assert.True(Host.Until(() => { Host.Frames(1, ("Run", 1)); return first.text == null; }, 1.1f));
        Assert.True(Host.Until(() => second.text == "Go", 1f));
        Host.Seconds(1.1f, ("Run", 1));
        Assert.Null(second.text);

        // Leaving the trigger and waiting hands the camera back to the player at full slerp speed.
        Host.Seconds(1f, ("Horizontal", -1));
        Host.Seconds(2.5f);
        Assert.Same(Player.transform, cam.Target);
        Assert.Equal(1f, cam.SlerpMultiplier, 3);
    }

    [Fact]
    public void WallsSendTheirBoundsAndWindowsReplayTheirParticles()
    {
        Host.Boot(() =>
        {
            GameObject wall = Kit.Piece("Wall", new Vector3(0, 1, -5));
            GameObject brick = Kit.Piece("Brick", new Vector3(0, 1, -5));
            brick.transform.SetParent(wall.transform);
            // The box is 4 by 2 by 1 around (0, 1, -5), so its minimum corner is (0 - 2, 1 - 1, -5
            // - 0.5) = (-2, 0, -5.5).
            brick.AddComponent<BoxCollider>().size = new Vector3(4, 2, 1);
            GameObject pane = Kit.Piece("Pane", new Vector3(5, 1, -5), "Untagged", "Window");
            pane.transform.SetParent(wall.transform);
            pane.AddComponent<BoxCollider>();
            pane.AddComponent<MeshRenderer>();
            GameObject glow = new GameObject("Glow");
            glow.transform.SetParent(pane.transform, false);
            glow.AddComponent<ParticleSystem>().emission.SetBursts(new[] { new ParticleSystem.Burst { maxCount = 3 } });
            pane.AddComponent<Window>();
            wall.AddComponent<Wall>();
        });
        Host.StartLevel();

        // Two colliders under the wall give two entries: the brick first with isWindow 0, the pane
        // on the Window layer second with 1.
        Assert.Equal(2, GameManager.Instance.wallCount);
        System.Collections.IList walls = Host.Get<System.Collections.IList>(Kit.Player.GetAbility.GetComponent<Remains>(), "wallData");
        Assert.Equal(2, walls.Count);
        Assert.Equal(new Vector3(-2, 0, -5.5f), walls[0].GetType().GetField("extMin").GetValue(walls[0]));
        Assert.Equal(0, walls[0].GetType().GetField("isWindow").GetValue(walls[0]));
        Assert.Equal(1, walls[1].GetType().GetField("isWindow").GetValue(walls[1]));

        GameObject pane = GameObject.Find("Pane");
        ParticleSystem system = pane.transform.GetChild(0).GetComponent<ParticleSystem>();
        // A particle hit starts the pane's burst of 3; a second hit while it plays leaves the
        // count at 3 a frame later.
        pane.SendMessage("OnParticleCollision", Kit.Player.GetAbility.gameObject);
        Assert.True(system.isPlaying);
        Assert.Equal(3, system.particleCount);
        pane.SendMessage("OnParticleCollision", Kit.Player.GetAbility.gameObject);
        Host.Frames(1);
        Assert.Equal(3, system.particleCount);
    }

    [Fact]
    public void SoundsBillboardsAndPortalTextsFollowTheirRules()
    {
        Host.Boot(() =>
        {
            Host.Set(Kit.Piece("Speaker", Vector3.zero).AddComponent<PlaySound>(), "soundName", "door");
            Kit.Piece("Sign", new Vector3(2, 1, 2)).AddComponent<CameraFacingBillboard>();
            GameObject portal = Kit.Piece("Exit2", new Vector3(4, 1, 4));
            portal.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            GameObject canvas = new GameObject("Canvas");
            canvas.transform.SetParent(portal.transform, false);
            GameObject label = new GameObject("Label");
            label.transform.SetParent(canvas.transform, false);
            label.AddComponent<PortalText>();
        });
        Host.StartLevel();

        Assert.Contains("door", Host.Played);
        Assert.Equal(Camera.main.transform.rotation, GameObject.Find("Sign").transform.rotation);
        Host.Seconds(5f);
        // Half a unit above the top of the portal's collider, which reaches y = 2.
        Vector3 expected = Camera.main.WorldToScreenPoint(new Vector3(4, 2.5f, 4));
        // The label is placed in screen coordinates, through WorldToScreenPoint of the main
        // camera.
        Assert.Equal(expected, GameObject.Find("Label").transform.position);
    }
}
