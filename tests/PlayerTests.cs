/*
 * Drives the player through a started level with scripted input and checks movement, sonar charge
 * and fire, the energy display, signature trails, absorbing, corrupted data blocks, the HUD and
 * the reset on a new scene. Each test boots the host and starts a level, then advances time with
 * Host.Seconds or Host.Frames while naming the input axes held for that span. The static helpers
 * at the top reach the current player, its ability, the sonar angle and the compute shader through
 * the game manager singleton and Kit, so they only give values after a boot. Host.Played collects
 * the names of played sounds and is cleared before the steps whose sounds are checked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Each access reads the value again, so after a reboot or scene change these give the current
    /// player rather than one captured earlier.
    /// </summary>
    static Player Player { get { return GameManager.Instance.Player; } }
    static Ability Ability { get { return Player.GetAbility; } }
    static float Angle { get { return Ability.DosageSonar.sonarAngle.ViewAngle; } }
    static ComputeShader Shader { get { return Kit.Shader; } }
    static Image Bar(int i) { return Kit.Bar(i); }
    /// <summary>
    /// The tests pass a value to set a field of the indexed struct in the named buffer, and leave
    /// it out to read the field back, as with absorbedAmount below.
    /// </summary>
    static object BufferField(string buffer, string structName, int index, string field, object value = null)
    {
        return Kit.BufferField(buffer, structName, index, field, value);
    }

    [Fact]
    public void MovesWithTheAxesTurnedByTheCameraAtWalkOrRunSpeed()
    {
        Host.Boot();
        Host.StartLevel();
        Vector3 start = Player.transform.position;

        // One second of full forward input covers 4 units along z, a walking speed of 4 per
        // second, and the height must not change.
        Host.Seconds(1f, ("Vertical", 1));
        Assert.Equal(4f, Player.transform.position.z - start.z, 1);
        Assert.Equal(start.y, Player.transform.position.y, 3);
        Assert.True(Player.GetComponent<Animator>().GetBool("isWalk"));

        // Half a second with Run added moves 4 more, reaching 8 from the start, a running speed of
        // 8 per second.
        Host.Seconds(0.5f, ("Vertical", 1), ("Run", 1));
        Assert.Equal(8f, Player.transform.position.z - start.z, 1);
        Assert.True(Player.GetComponent<Animator>().GetBool("isRun"));

        // Yaw 90 turns the camera's forward to +x and its right to -z, so forward plus right must
        // move along +x and -z; the move still spans 4 units, about 2.83 on each axis, so the
        // diagonal is no faster than a straight walk.
        Camera.main.transform.eulerAngles = new Vector3(50, 90, 0);
        start = Player.transform.position;
        Host.Seconds(1f, ("Vertical", 1), ("Horizontal", 1));
        Vector3 moved = Player.transform.position - start;
        Assert.Equal(4f, moved.magnitude, 1);
        Assert.True(moved.x > 2.5f && moved.z < -2.5f);
        Quaternion facing = Player.transform.rotation;

        // An input of 0.1 counts as no movement: the facing stays as it was and the walk flag is
        // cleared.
        Host.Seconds(0.5f, ("Vertical", 0.1f));
        Assert.Equal(facing, Player.transform.rotation);
        Assert.False(Player.GetComponent<Animator>().GetBool("isWalk"));

        // Movement input must be ignored both after game over and in the Intro state.
        GameManager.Instance.GameOver();
        start = Player.transform.position;
        Host.Seconds(0.5f, ("Vertical", 1));
        Assert.Equal(start, Player.transform.position);
        GameManager.Instance.State = GameManager.GameState.Intro;
        Host.Seconds(0.5f, ("Vertical", 1));
        Assert.Equal(start, Player.transform.position);
    }

    [Fact]
    public void SonarChargesWhileFireIsHeldAndFiresOnRelease()
    {
        Host.Boot();
        Host.StartLevel();
        Host.Played.Clear();

        // Holding Fire for half a second widens the sonar angle to 50 and plays only the charging
        // sound.
        Host.Seconds(0.5f, ("Fire", 1));
        Assert.Equal(50f, Angle, 0);
        Assert.Equal(new[] { "charging_sound" }, Host.Played);
        // With angle 50 the expected cost is 100 - (50 + 100/60) * 0.1, about 94.83.
        Assert.Equal(100f - 1f * (Angle + 100f / 60f) * 0.1f, Ability.GetAbilityCost(), 3);

        // Releasing Fire for one frame shoots a burst whose arc, count, speed and energy cost all
        // come from the charged angle of 50.
        Host.Frames(1);

        ParticleSystem system = Ability.GetComponent<ParticleSystem>();
        ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[1];
        system.emission.GetBursts(bursts);
        Assert.Contains("shot", Host.Played);
        Assert.Equal(50f, system.shape.arc, 0);
        Assert.Equal(50, bursts[0].maxCount);
        // Speed 50 / (50 / 100) = 100; energy drops by 50 * 0.1 = 5, to 95.
        Assert.Equal(50 / (system.shape.arc / 100f), system.main.startSpeed.constant, 3);
        Assert.Equal(100f - system.shape.arc * 0.1f, Player.Energy, 3);
        Assert.Equal(50, system.particleCount);
        Assert.Equal(0f, Angle);
        Assert.Equal(Player.MaxEnergy, Ability.GetAbilityCost());

        // Holding Fire again right after a shot does not charge; after a rest, Fire with
        // Deactivate held neither charges nor shoots on release.
        Host.Seconds(0.5f, ("Fire", 1));
        Assert.Equal(0f, Angle);
        Host.Seconds(0.5f);
        Host.Played.Clear();
        Host.Seconds(0.5f, ("Fire", 1), ("Deactivate", 1));
        Assert.Equal(0f, Angle);
        Host.Frames(1);
        Assert.DoesNotContain("shot", Host.Played);

        // Pausing, going back to the menu and restarting must stop the old burst, clear its
        // particles and let charging work again.
        Host.Frames(1, ("Pause", 1));
        Host.Click("BackToMenuBtn");
        Host.StartLevel();
        Assert.False(system.isPlaying);
        Assert.Equal(0, system.particleCount);
        Host.Seconds(0.2f, ("Fire", 1));
        Assert.True(Angle > 0);
    }

    [Fact]
    public void EnergyIsClampedAndShownOnTheBarAndTheIdleParticles()
    {
        Host.Boot();
        Host.StartLevel();
        Image bar = GameObject.Find("EnergyBar").GetComponent<Image>();
        ParticleSystem idle = Player.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>();

        // A quarter of the energy fills a quarter of the bar and sets the idle particle size to
        // 0.35.
        Player.Energy = 25;
        Assert.Equal(0.25f, bar.fillAmount);
        Assert.Equal(0.35f, idle.main.startSize.constant, 4);

        // Values above 100 clamp to 100, giving an idle size of 0.5; negative values clamp to 0
        // and empty the bar.
        Player.Energy = 250;
        Assert.Equal(100f, Player.Energy);
        Assert.Equal(0.5f, idle.main.startSize.constant, 4);
        Player.Energy = -5;
        Assert.Equal(0f, Player.Energy);
        Assert.Equal(0f, bar.fillAmount);
    }

    [Fact]
    public void SignatureLaysATrailOfLinkedTriggers()
    {
        Host.Boot();
        Host.StartLevel();
        Signature signature = Player.GetSignature;
        Host.Played.Clear();

        // One frame with Signature starts it; a second of walking then lays the trail, expected at
        // four or five pieces.
        Host.Frames(1, ("Signature", 1));
        Host.Seconds(1f, ("Vertical", 1));

        GameObject[] trail = GameObject.FindGameObjectsWithTag("SignatureTemp");
        Assert.Contains("signature_activation", Host.Played);
        Assert.True(signature.GetComponent<ParticleSystem>().isPlaying);
        Assert.InRange(trail.Length, 4, 5);
        // The pieces, in the order found, are linked both ways: the first has no Previous, and its
        // Next points back to it.
        SignatureCylinder first = trail[0].GetComponent<SignatureCylinder>();
        Assert.Null(first.Previous);
        Assert.Same(trail[1].GetComponent<SignatureCylinder>(), first.Next);
        Assert.Same(first, first.Next.Previous);
        Assert.Equal(LayerMask.NameToLayer("SignatureTemp"), trail[0].layer);
        Assert.True(trail[0].GetComponent<Collider>().isTrigger);
        // One activation uses one signature; bar 0 stays full while bar 1 reads about 0.8 after
        // that second of use.
        Assert.Equal(1, signature.NbUses);
        Assert.Equal("Signatures Left: 1", GameObject.Find("Signatures").GetComponent<Text>().text);
        Assert.Equal(1f, Bar(0).fillAmount);
        Assert.Equal(0.8f, Bar(1).fillAmount, 1);

        // Pressing Signature again stops it and empties bar 1; three seconds later every trail
        // piece is gone.
        Host.Frames(1, ("Signature", 1));
        Assert.Equal(0f, Bar(1).fillAmount);
        Assert.False(signature.IsPlaying);
        Host.Seconds(3f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("SignatureTemp"));

        // The signature's particle size doubles from 0.3 to 0.6 while Run is held.
        Assert.Equal(0.3f, signature.GetComponent<ParticleSystem>().main.startSize.constant);
        Host.Frames(1, ("Run", 1));
        Assert.Equal(0.6f, signature.GetComponent<ParticleSystem>().main.startSize.constant);

        // With no uses left, pressing Signature neither starts it nor plays any sound.
        signature.NbUses = 0;
        Host.Played.Clear();
        Host.Frames(1, ("Signature", 1));
        Assert.False(signature.IsPlaying);
        Assert.Empty(Host.Played);
    }

    [Fact]
    public void AbsorbingTurnsTheKernelsCountIntoEnergyAndSlows()
    {
        Host.Boot();
        Host.StartLevel();
        Player.Energy = 50;
        Host.Played.Clear();

        // Absorbing sets the shader flag and cuts speed from 4 to 2.4.
        Host.Frames(1, ("Absorb", 1));
        Remains remains = Ability.GetComponent<Remains>();
        Assert.True(remains.Absorbing);
        Assert.Equal(true, Shader.GetValue("isAbsorbing"));
        Assert.Equal(2.4f, Player.Speed, 3);
        // Seven kernels written to the player buffer become 7 energy, 50 to 57, and the counter is
        // back to 0 after being read.
        BufferField("playerBuffer", "PlayerData", 0, "absorbedAmount", 7);
        Host.Seconds(1f, ("Absorb", 1));

        Assert.Equal(57f, Player.Energy);
        Assert.Equal(0, BufferField("playerBuffer", "PlayerData", 0, "absorbedAmount"));
        Assert.Equal(new[] { "absorb" }, Host.Played);
        Assert.True(AudioService.Instance.GetAudioSource("absorb", true).isPlaying);
        Assert.Equal(new[] { Player.transform.position.x, Player.transform.position.y, Player.transform.position.z }, (float[])Shader.GetValue("playerPos"));

        // With absorbAmount set to 0.1 in the characteristics struct, two more kernels are
        // expected to bring energy to exactly 58.
        Host.SetStruct(Player, "characteristics", ("absorbAmount", 0.1f));
        BufferField("playerBuffer", "PlayerData", 0, "absorbedAmount", 2);
        Host.Seconds(1f, ("Absorb", 1));
        Assert.Equal(58f, Player.Energy);

        // One frame without Absorb ends absorbing and stops its sound.
        Host.Frames(1);
        Assert.False(remains.Absorbing);
        Assert.False(AudioService.Instance.GetAudioSource("absorb").isPlaying);

        // Once destroyed, the remains no longer answer a scene load.
        UnityEngine.Object.Destroy(Ability.gameObject);
        Host.Frames(1);
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Level);
        Host.Frames(1);
        Assert.Equal(Scenes.Level, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ACorruptedDataBlockRegistersItselfAndSlowsThePlayerNearIt()
    {
        // The block is built in the boot callback so it exists before the level starts; its
        // trigger radius must become the 3 of reductionSpeedRadius, and it must register one
        // absorber with its position and attract radius in the shader buffer.
        Host.Boot(() =>
        {
            GameObject block = new GameObject("Block") { tag = "CorruptedDataBlock", layer = LayerMask.NameToLayer("CorruptedDataBlock") };
            block.transform.position = new Vector3(6, 1, 0);
            block.AddComponent<SphereCollider>().isTrigger = true;
            block.AddComponent<MeshRenderer>().material = new Material(null);
            CorruptedDataBlock cdb = block.AddComponent<CorruptedDataBlock>();
            cdb.reductionSpeedRadius = 3;
            cdb.absorbParameters = new AbsorbParameters { reductionSpeed = 50, absorbRadius = 1, attractRadius = 2, attractPower = 3 };
        });
        Host.StartLevel();

        Assert.Equal(3f, GameObject.Find("Block").GetComponent<SphereCollider>().radius);
        Assert.Equal(1, Shader.GetValue("nbAbsorbers"));
        Assert.Equal(new Vector3(6, 1, 0), BufferField("absorbersData", "AbsorbersData", 0, "position"));
        Assert.Equal(2f, BufferField("absorbersData", "AbsorbersData", 0, "attractRadius"));

        // A second of walking toward the block lowers speed into the 1 to 2 range.
        Host.Seconds(1f, ("Horizontal", 1));
        Assert.InRange(Player.Speed, 1f, 2f);

        while (Player.transform.position.x > 2.9f) Host.Frames(1, ("Horizontal", -1));
        float outside = Player.Speed;
        Host.Frames(10);
        // Outside, speed recovers by 0.01 * 4 = 0.04 per frame, 0.4 over ten frames, and is back
        // at the full 4 after two more seconds.
        Assert.Equal(outside + 10 * 0.01f * 4f, Player.Speed, 3);
        Host.Seconds(2f);
        Assert.Equal(4f, Player.Speed);
    }

    [Fact]
    public void TheHudShowsCollectiblesAndTime()
    {
        Host.Boot();
        Host.StartLevel();
        Text collectibles = GameObject.Find("Collectibles").GetComponent<Text>();
        Text time = GameObject.Find("Timer").GetComponent<Text>();

        // The count starts at 1 and the timer reads 4:59 once the level is running; setting the
        // count updates the text at once.
        Assert.Equal("X 1", collectibles.text);
        Assert.Equal("4:59", time.text);
        GameManager.Instance.NbCollectibles = 3;
        Assert.Equal("X 3", collectibles.text);

        // Booting with PenTest as the second argument makes the timer show N/A.
        Host.Boot(null, "PenTest");
        Host.StartLevel();
        Assert.Equal("N/A", GameObject.Find("Timer").GetComponent<Text>().text);
    }

    [Fact]
    public void ANewSceneResetsThePlayer()
    {
        Host.Boot();
        Host.StartLevel();
        // Moving, using the signature, lowering energy and setting a speed reduction make each
        // reset value checked below differ from the state before the restart.
        Host.Seconds(0.5f, ("Vertical", 1), ("Run", 1));
        Host.Frames(1, ("Signature", 1));
        Player.Energy = 10;
        Host.Set(Player, "speedReduction", 0.5f);
        ParticleSystem idle = Player.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>();

        // Winning and restarting must put the player back at (0, 1, 0) with full energy, walking,
        // two signature uses and speed 4, and restart the idle particles from the start; the
        // collectible count is checked one frame later.
        GameManager.Instance.LevelDone();
        Host.Click("WinRestartBtn");

        Assert.Equal(new Vector3(0, 1, 0), Player.transform.position);
        Assert.Equal(100f, Player.Energy);
        Assert.Equal(PlayerState.Walking, Player.State);
        Assert.Equal(2, Player.GetSignature.NbUses);
        Assert.Equal(4f, Player.Speed);
        Assert.True(idle.isPlaying);
        Assert.True(idle.time < 0.05f);
        Host.Frames(1);
        Assert.Equal(1, GameManager.Instance.NbCollectibles);
    }
}
