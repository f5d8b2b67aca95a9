/*
 * Builds small levels by passing a setup callback to Host.Boot that places guards, cameras and
 * walls through Kit, starts the level, then advances time with Host.Frames, Host.Seconds or
 * Host.Until while holding inputs given as name and value pairs. The checks read each enemy's
 * state and navigation, the game state, per-id data through Kit.EnemyData, and the sound names in
 * Host.Played. Host.Until takes a condition and a time limit, and its result is asserted true.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GuardTests
{
    /// <summary>
    /// Takes the first object the engine finds, which these tests use only when the level holds one
    /// object of that type.
    /// </summary>
    static T Find<T>() where T : Object { return Object.FindObjectsOfType<T>()[0]; }
    static GameManager.GameState State { get { return GameManager.Instance.State; } }

    [Fact]
    public void AGuardPatrolsItsStepsInALoopAndReportsItself()
    {
        Host.Boot(() => Kit.Guard<ZERT_Bot>(new Vector3(10, 1, 10), 10, 1,
            new Vector3(10, 1, 12), new Vector3(12, 1, 12), new Vector3(12, 1, 10)));
        Host.StartLevel();
        Enemy guard = Find<Enemy>();
        List<int> steps = new List<int> { guard.StepCount };

        // Watches the step index frame by frame. Whenever it changes, the guard must stay put for
        // 0.3 s after four more frames, so it pauses at each step.
        for (int i = 0; i < 60 * 7; i++)
        {
            Host.Frames(1);
            if (guard.StepCount != steps[steps.Count - 1])
            {
                steps.Add(guard.StepCount);
                Host.Frames(4);
                Vector3 idle = guard.transform.position;
                Host.Seconds(0.3f);
                Assert.Equal(idle, guard.transform.position);
            }
        }

        // Three steps, indexed 0 to 2, wrap back to 0, so the patrol loops rather than walking
        // back.
        Assert.Equal(new[] { 0, 1, 2, 0, 1 }, steps.GetRange(0, 5));
        // Sent in Update, before the agent's step of the same frame.
        Assert.True(Vector3.Distance(guard.transform.position, (Vector3)Kit.EnemyData(0, "position")) < 0.05f);
        Assert.True(Vector3.Distance(guard.transform.TransformDirection(Vector3.forward), (Vector3)Kit.EnemyData(0, "direction")) < 0.05f);
        Assert.Equal(3f, Kit.EnemyData(0, "lifeAreaRadius"));
        Assert.Equal(5f, Kit.EnemyData(0, "viewAngle"));
    }

    [Fact]
    public void APlayerInTheLifeAreaMakesAStillGuardLookThenTurnBack()
    {
        Host.Boot(() => Kit.Guard<ZERT_Bot>(new Vector3(0, 1, 3), 10, 1));
        Host.StartLevel();
        Enemy guard = Find<Enemy>();

        Assert.Equal(EnemyState.Alert, guard.State);
        Assert.Contains("zone_de_vie", Host.Played);
        Assert.True(guard.Navigation.isStopped);
        // eulerAngles.y lies in [0, 360), so the second wait accepts only a turn that ends at or
        // just past 0, not one that stops at 359.8.
        Assert.True(Host.Until(() => Mathf.Abs(guard.transform.eulerAngles.y - 180f) < 0.5f, 1.2f));
        Assert.True(Host.Until(() => guard.transform.eulerAngles.y < 0.5f, 0.7f));
        Assert.False(guard.Navigation.isStopped);
        Assert.Equal(GameManager.GameState.Gameplay, State);

        // A glimpse while the alert waits, then the player runs off out of sight and out of the area.
        Host.Boot(() =>
        {
            Enemy side = Kit.Guard<ZERT_Bot>(new Vector3(4, 1, 2), 60, 10);
            side.transform.eulerAngles = new Vector3(0, 90, 0);
            Host.Set(side, "lifeAreaRadius", 2.5f);
            Host.Set(side, "waitAfterPlayerEntrance", 2f);
        });
        Host.StartLevel();
        guard = Find<Enemy>();
        // The condition steps one frame itself with Horizontal and Run held, so the player keeps
        // running until the guard spots it, for at most 1.5 s.
        Assert.True(Host.Until(() => { Host.Frames(1, ("Horizontal", 1), ("Run", 1)); return guard.State == EnemyState.PlayerSpotted; }, 1.5f));
        Host.Seconds(0.3f, ("Vertical", -1), ("Run", 1));
        Host.Seconds(0.5f);
        // After 0.3 s of running along -z and 0.5 s of standing, the glimpse has lapsed: the guard
        // is back on routine, moving, and the game goes on.
        Assert.Equal(EnemyState.Routine, guard.State);
        Assert.False(guard.Navigation.isStopped);
        Assert.Equal(GameManager.GameState.Gameplay, State);
    }

    [Fact]
    public void AGuardFollowsASignatureTrail()
    {
        Host.Boot(() =>
        {
            Enemy guard = Kit.Guard<ZERT_Bot>(new Vector3(2, 1, 0), 60, 4);
            guard.transform.eulerAngles = new Vector3(0, 180, 0);
            Host.Set(guard, "lifeAreaRadius", 0.5f);
        });
        Host.StartLevel();
        Enemy guard = Find<Enemy>();

        Host.Frames(1, ("Signature", 1));
        Host.Seconds(1f, ("Vertical", -1), ("Run", 1));
        // Signature is pressed once before and once after a second of running along -z. Only then
        // is the guard following, at speed 4.
        Host.Frames(1, ("Signature", 1), ("Vertical", -1), ("Run", 1));
        Assert.Equal(EnemyState.FollowingSignature, guard.State);
        Assert.Equal(4f, guard.Navigation.speed);
        Host.Seconds(2f, ("Vertical", -1), ("Run", 1));

        // The guard ends near x = 0 and beyond z = -5, far from its start at (2, 1, 0).
        Assert.InRange(guard.transform.position.x, -0.2f, 0.2f);
        Assert.True(guard.transform.position.z < -5f);
        Assert.Equal(GameManager.GameState.Gameplay, State);

        // Once the trail fades, a guard without steps walks home and faces where it was placed.
        Assert.True(Host.Until(() => guard.transform.position == new Vector3(2, 1, 0), 8f));
        Host.Seconds(0.5f);
        Assert.InRange(guard.transform.eulerAngles.y, 175f, 185f);
    }

    [Fact]
    public void ASustainedSightEndsTheGameNamingTheGuardsKind()
    {
        foreach (string kind in new[] { "ZERT_Bot", "Slammer", "Stuxnet", "CryptoLocker" })
        {
            Host.Boot(() =>
            {
                // Each kind is looked up by name in the game's assembly and passed to Kit.Guard as
                // its type argument, with an empty step array.
                Enemy guard = (Enemy)typeof(Kit).GetMethod("Guard").MakeGenericMethod(typeof(Enemy).Assembly.GetType(kind))
                    .Invoke(null, new object[] { new Vector3(5, 1, 0), 60f, 10f, new Vector3[0] });
                guard.transform.eulerAngles = new Vector3(0, 270, 0);
                Host.Set(guard, "lifeAreaRadius", 0.5f);
                // The glass on the Window layer stands 2.5 units in front of the guard, which
                // faces -x from x = 5. Sight must pass through it, since the game ends within 0.3
                // s.
                GameObject glass = Kit.Piece("Glass", new Vector3(2.5f, 1, 0), "Untagged", "Window");
                glass.AddComponent<BoxCollider>();
            });
            Host.StartLevel();
            Host.Seconds(0.3f);
            Assert.Equal(GameManager.GameState.GameOver, State);
            Assert.Equal(kind, GUIMgr.Instance.KillerType);
        }

        Host.Boot(() =>
        {
            Kit.Guard<ZERT_Bot>(new Vector3(5, 1, 0), 60, 10).transform.eulerAngles = new Vector3(0, 270, 0);
            Kit.Piece("Wall", new Vector3(2.5f, 1, 0)).AddComponent<BoxCollider>();
        });
        Host.StartLevel();
        Host.Seconds(1f);
        Assert.Equal(GameManager.GameState.Gameplay, State);
        Object.Destroy(GameObject.Find("Wall"));
        Host.Seconds(0.1f);
        Assert.Equal(EnemyState.PlayerSpotted, Find<Enemy>().State);
        Assert.Equal(GameManager.GameState.Gameplay, State);
        Host.Seconds(0.15f);
        // With the wall gone, the guard has spotted the player at 0.1 s but the game goes on, and
        // by 0.25 s the game is over. So the game ends only after sight has lasted more than 0.1 s
        // and at most 0.25 s.
        Assert.Equal(GameManager.GameState.GameOver, State);
    }

    [Fact]
    public void ACryptoLockerChasesThePlayerThenGoesBack()
    {
        Host.Boot(() =>
        {
            Enemy guard = Kit.Guard<CryptoLocker>(new Vector3(0, 1, 3), 10, 0.5f);
            Host.Set(guard, "timeFollowingPlayer", 1f);
        });
        Host.StartLevel();
        Enemy guard = Find<Enemy>();
        Assert.Equal(EnemyState.Alert, guard.State);

        Host.Seconds(0.9f, ("Horizontal", -1), ("Run", 1));
        Assert.Equal(4f, guard.Navigation.speed);
        // After 0.9 s of the player running along -x, the chase runs at speed 4. Its destination
        // is within 0.2 * 8 + 0.1 = 1.7 units of the player and past x = -2.
        Assert.True(Vector3.Distance(guard.Navigation.destination, Kit.Player.transform.position) <= 0.2f * 8f + 0.1f);
        Assert.True(guard.Navigation.destination.x < -2f);

        Host.Seconds(1f, ("Horizontal", -1), ("Run", 1));
        Assert.Equal(2f, guard.Navigation.speed);
        // At 1.9 s, past the one-second chase set above, the guard walks at speed 2 back to its
        // start at (0, 1, 3).
        Assert.Equal(new Vector3(0, 1, 3), guard.Navigation.destination);
    }

    [Fact]
    public void AStuxnetWarpsOnEveryOtherStep()
    {
        Host.Boot(() =>
        {
            Enemy guard = Kit.Guard<Stuxnet>(new Vector3(3, 1, 0), 10, 0.5f, new Vector3(3, 1, 3), new Vector3(3, 1, 9));
            Host.Set(guard, "lifeAreaRadius", 0.5f);
            Host.Set(guard, "tpSignPrefab", Engine.Prefab("TpSign", sign => { }));
        });
        Host.StartLevel();
        Enemy guard = Find<Enemy>();

        Host.Seconds(2.3f);
        Vector3 waiting = guard.transform.position;
        Assert.Equal(new Vector3(3, 1, 3), waiting);
        Assert.Equal(0f, guard.Navigation.speed);
        Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "TpSign(Clone)").Length);
        // At 2.3 s the guard waits on its first step with speed 0. Two signs are placed, and the
        // warp sound has not played yet.
        Assert.DoesNotContain("tp_stuxnet", Host.Played);

        Host.Seconds(0.8f);
        Assert.Equal(new Vector3(3, 1, 9), guard.transform.position);
        Assert.Empty(System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "TpSign(Clone)"));
        Assert.Contains("tp_stuxnet", Host.Played);
        AudioSource sound = AudioService.Instance.GetAudioSource("tp_stuxnet");
        Assert.Equal(1f, sound.spatialBlend);
        Assert.Equal(7.5f, sound.minDistance);
        Assert.Equal(15f, sound.maxDistance);
        // 0.8 s later the guard stands exactly on the second step and the signs are gone. The warp
        // sound plays in 3D at the arrival point, heard from 7.5 to 15 units.
        Assert.Equal(new Vector3(3, 1, 9), sound.transform.position);
    }

    [Fact]
    public void ASlammersAuraTakesItsRadiusAndSlowsThePlayer()
    {
        Host.Boot(() =>
        {
            Enemy guard = Kit.Guard<Slammer>(new Vector3(3, 1, 0), 10, 0.5f);
            guard.tag = "Slammer";
            Host.Set(guard, "slowAuraRadius", 4f);
            Host.Set(guard, "lifeAreaRadius", 0.5f);
        });
        Host.StartLevel();

        Assert.Equal(4f, Find<Slammer>().GetComponent<SphereCollider>().radius);
        Host.Seconds(1f);
        Assert.InRange(Kit.Player.Speed, 1f, 1.5f);
    }

    [Fact]
    public void ASecurityCameraSweepsAndSpotsThePlayer()
    {
        Host.Boot(() =>
        {
            SecurityCamera cam = Kit.Camera<SecurityCamera>(new Vector3(10, 1, 10), 0, 60, 5);
            Host.Set(cam, "pauseDuration", 1f);
        });
        Host.StartLevel();
        Transform cam = Find<SecurityCamera>().transform;

        Host.Seconds(0.5f);
        // The camera sweeps up to 90 degrees: midway at 0.5 s, at 90 by 1.1 s, held there through
        // 1.9 s by the one-second pause, and heading back by 2.6 s.
        Assert.InRange(cam.eulerAngles.y, 40f, 60f);
        Host.Seconds(0.6f);
        Assert.Equal(90f, cam.eulerAngles.y, 1);
        Host.Seconds(0.8f);
        Assert.Equal(90f, cam.eulerAngles.y, 1);
        Host.Seconds(0.7f);
        Assert.InRange(cam.eulerAngles.y, 10f, 80f);
        Assert.Equal(0, Kit.EnemyData(0, "drawLifeArea"));
        Assert.Equal(30f, Kit.EnemyData(0, "viewAngle"));
        Assert.Equal(5f, Kit.EnemyData(0, "lifeAreaRadius"));

        // Past 360 the sweep goes back the short way: from 300 up to 30, then down through 345.
        Host.Boot(() => Host.Set(Kit.Camera<SecurityCamera>(new Vector3(10, 1, 10), 300, 60, 5), "pauseDuration", 1f));
        Host.StartLevel();
        cam = Find<SecurityCamera>().transform;
        Host.Seconds(2.6f);
        Assert.True(Vector3.Angle(Quaternion.Euler(0, 345, 0) * Vector3.forward, cam.TransformDirection(Vector3.forward)) < 20f);

        // With its angle set to 0 and facing -x from x = 5, the camera ends the game within half a
        // second and is named as the killer.
        Host.Boot(() => Host.Set(Kit.Camera<SecurityCamera>(new Vector3(5, 1, 0), 270, 60, 10), "angle", 0f));
        Host.StartLevel();
        Host.Seconds(0.5f);
        Assert.Equal(GameManager.GameState.GameOver, State);
        Assert.Equal("Security Camera", GUIMgr.Instance.KillerType);
    }

    [Fact]
    public void AFlashingCameraLooksOnlyOutsideItsClearPhase()
    {
        Host.Boot(() => Kit.Camera<FlashingCamera>(new Vector3(5, 1, 0), 270, 60, 10));
        Host.StartLevel();
        Assert.True(Host.Until(() => (float)Kit.EnemyData(0, "colorMultiplier") > 0.25f, 2f));
        float dim = (float)Kit.EnemyData(0, "colorMultiplier");
        Host.Frames(4);
        Assert.True((float)Kit.EnemyData(0, "colorMultiplier") > dim);
        Assert.Equal(1, Kit.EnemyData(0, "drawFov"));
        Assert.Equal(0, Kit.EnemyData(0, "drawLifeArea"));
        Assert.True(Host.Until(() => (float)Kit.EnemyData(0, "colorMultiplier") >= 1f, 1f));
        // Reaching full brightness does not end the game by itself; the end comes within the next
        // half second.
        Assert.Equal(GameManager.GameState.Gameplay, State);

        Assert.True(Host.Until(() => State == GameManager.GameState.GameOver, 0.5f));
        Assert.Equal("Flashing Camera", GUIMgr.Instance.KillerType);
    }

    [Fact]
    public void AFieldOfViewMeshStopsAtWallsButNotAtWindows()
    {
        foreach (string layer in new[] { "Default", "Window" })
        {
            Host.Boot(() =>
            {
                FieldOfView fov = Kit.Eyes(Kit.Piece("Eye", new Vector3(20, 1, 0)), 90, 5);
                fov.meshResolution = 0.1f;
                fov.edgeResolveIterations = 4;
                fov.edgeDstThreshold = 0.5f;
                Host.Set(fov, "drawFOV", true);
                Host.Set(fov, "collides", true);
                // The block is 1 unit deep and centred 3 units along z from the eye, so its near
                // face lies at z = 2.5.
                Kit.Piece("Block", new Vector3(20, 1, 3), "Untagged", layer).AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
            });
            Host.StartLevel();
            Vector3[] vertices = GameObject.Find("FOV").GetComponent<MeshFilter>().mesh.vertices;

            Assert.Equal(Vector3.zero, vertices[0]);
            Assert.Equal(5f, vertices[1].magnitude, 2);
            // A wall cuts this ray at the block's near face, 2.5, while a window lets it run the
            // full 5.
            Assert.Equal(layer == "Window" ? 5f : 2.5f, vertices[5].z, 1);
            // The fan ends on the last ray, at 45 degrees right, past the edge points found on the way.
            Vector3 last = vertices[System.Linq.Enumerable.Max(GameObject.Find("FOV").GetComponent<MeshFilter>().mesh.triangles)];
            // The last ray, at +45 degrees with radius 5, ends at 5 * cos 45 = 3.54 on both x and
            // z.
            Assert.True(Vector3.Distance(new Vector3(3.54f, 0, 3.54f), last) < 0.01f);
        }

        Host.Boot(() =>
        {
            FieldOfView all = Kit.Eyes(Kit.Piece("Eye", new Vector3(20, 1, 0)), 360, 5);
            Host.Set(all, "drawFOV", true);
        });
        Host.StartLevel();
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EachGuardAndCameraTakesAnIdAndThoseBeyondTheSlotsAreDropped()
    {
        Host.Boot(() =>
        {
            for (int i = 0; i < 26; i++) Kit.Camera<SecurityCamera>(new Vector3(i * 2 - 25, 1, 20), 0, 10, 1);
        });
        Host.StartLevel();

        Assert.Equal(26, GameManager.Instance.enemyCount);
        SecurityCamera[] cameras = Object.FindObjectsOfType<SecurityCamera>();
        // Expects FindObjectsOfType order to match the ids, so camera 24 has its position in slot
        // 24, and no error is logged for any of the 26.
        Assert.Equal(cameras[24].transform.position, Kit.EnemyData(24, "position"));
        Assert.Empty(Engine.Errors);
    }
}
