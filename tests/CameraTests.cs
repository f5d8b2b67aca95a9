/*
 * Drives the game's camera and graphics code through the host, which boots scenes, steps frames
 * and presses UI buttons, and checks the results against plain numbers. Tests that touch a scene
 * first call Host.Boot or Engine.Reset, because the engine, input and scene state are static and
 * would otherwise carry over from the previous test. The checks cover the follow camera across a
 * reload, the UI camera mode and its render texture, shake, the material cache, the wheel, the
 * sonar mesh and small helpers.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Looked up again on every read, so after a reload it returns the component on whichever
    /// camera is main at that moment.
    /// </summary>
    static CameraBehaviour Behaviour { get { return Camera.main.GetComponent<CameraBehaviour>(); } }

    [Fact]
    public void TheCameraFollowsItsTargetAndGetsThePlayerBackOnEachLoad()
    {
        Host.Boot();
        Host.StartLevel();
        Transform camera = Camera.main.transform, player = Kit.Player.transform;
        Assert.Same(player, Behaviour.Target);

        Vector3 before = camera.position;
        Host.Frames(1);
        // One frame is one slerp step with factor 0.1 * FrameTime * 100. For a 1/60 s frame that
        // factor is about 0.167 of the way from the old position to the player's position plus the
        // offset.
        Assert.Equal(Vector3.Slerp(before, player.position + Behaviour.Offset, 0.1f * (Host.FrameTime * 100)), camera.position);
        Host.Seconds(3f);
        Assert.True(Vector3.Distance(player.position + Behaviour.Offset, camera.position) < 0.01f);

        Behaviour.SlerpMultiplier = 0.5f;
        Host.Frames(10);
        // The expected 0.89 is 1 - 0.01 * 11, checked to three decimals. It does not depend on the
        // 0.5 written just before.
        Assert.Equal(1f - 0.01f * 11, Behaviour.SlerpMultiplier, 3);
        Behaviour.Target = GameObject.Find("Exit").transform;

        GameManager.Instance.LevelDone();
        // Finishing the level and pressing the win screen's restart button must point the camera
        // back at the player and restore a multiplier of 1.
        Host.Click("WinRestartBtn");
        Assert.Same(player, Behaviour.Target);
        Assert.Equal(1f, Behaviour.SlerpMultiplier);
    }

    [Fact]
    public void OutsideGameplayTheCameraIsInUiModeWithBloomFromTheCrtWeight()
    {
        Host.Boot();
        Animator animator = Camera.main.GetComponent<Animator>();
        PostProcessingProfile profile = Camera.main.GetComponent<PostProcessingBehaviour>().profile;

        Assert.True(animator.GetBool("UIOpen"));
        Assert.Equal(AnimatorUpdateMode.UnscaledTime, animator.updateMode);
        Assert.True(new Vector3(50, 0, 0) == Camera.main.transform.eulerAngles);
        Camera.main.GetComponent<CRTImageEffect>().Weight = 0.25f;
        Host.Frames(1);
        // One frame is stepped after each weight change before the radius is read. A weight of
        // 0.25 gives a bloom radius of 2, and a weight of 0.75 gives 1.
        Assert.Equal(2f, profile.bloom.settings.bloom.radius);
        Camera.main.GetComponent<CRTImageEffect>().Weight = 0.75f;
        Host.Frames(1);
        Assert.Equal(1f, profile.bloom.settings.bloom.radius);

        Host.StartLevel();
        Assert.False(animator.GetBool("UIOpen"));
    }

    [Fact]
    public void ShakeMovesTheCameraByAtMostATenthOfItsStrength()
    {
        Host.Boot();
        Vector3 before = Camera.main.transform.position;

        Behaviour.Shake();

        float moved = Vector3.Distance(before, Camera.main.transform.position);
        Assert.InRange(moved, 0.0001f, 0.05f);
    }

    [Fact]
    public void TheUiCameraRendersIntoAScreenSizedTextureShownByTheRawImage()
    {
        Host.Boot();
        Transform camera = Camera.main.transform;

        RenderTexture texture = camera.GetChild(1).GetComponent<Camera>().targetTexture;
        Assert.Equal((1920, 1080, 24), (texture.width, texture.height, texture.depth));
        Assert.Same(texture, camera.GetChild(0).GetChild(0).GetChild(0).GetComponent<RawImage>().texture);
    }

    [Fact]
    public void MaterialFactoryCachesOneMaterialPerShader()
    {
        Engine.Reset();
        Shader bloom = Engine.AddShader("Hidden/Post FX/Bloom");
        MaterialFactory factory = new MaterialFactory();

        Material material = factory.Get("Hidden/Post FX/Bloom");
        // From the shader name Hidden/Post FX/Bloom, the expected material name drops the Hidden/
        // prefix and the space, and turns the remaining slash into a spaced dash.
        Assert.Equal("PostFX - Bloom", material.name);
        Assert.Same(bloom, material.shader);
        Assert.Equal(HideFlags.DontSave, material.hideFlags);
        Assert.Same(material, factory.Get("Hidden/Post FX/Bloom"));

        ArgumentException error = Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Late"));
        Assert.Equal("Shader not found (Hidden/Late)", error.Message);
        Engine.AddShader("Hidden/Late");
        Assert.NotNull(factory.Get("Hidden/Late"));

        factory.Dispose();
        // Dispose destroys the cached material, so == null holds for it. The next Get then builds
        // a fresh material instead of returning the old one.
        Assert.True(material == null);
        Assert.NotSame(material, factory.Get("Hidden/Post FX/Bloom"));
    }

    [Fact]
    public void TheWheelSpinsWithTheArrowsAndShowsItsMotion()
    {
        Material Wheel()
        {
            GameObject wheel = new GameObject("Wheel");
            wheel.AddComponent<Rigidbody>();
            ExampleWheelController controller = wheel.AddComponent<ExampleWheelController>();
            controller.acceleration = 60;
            controller.motionVectorRenderer = wheel.AddComponent<MeshRenderer>();
            return controller.motionVectorRenderer.material = new Material(null);
        }
        Engine.Reset();
        Material motion = null;
        Engine.RegisterScenes(("Wheel", () => motion = Wheel()));
        Engine.LoadFirstScene();
        Rigidbody body = UnityEngine.Object.FindObjectsOfType<Rigidbody>()[0];

        Host.Seconds(0.25f, ("UpArrow", 1));
        // With acceleration 60 held for 0.25 s, the spin reaches 60 * 0.25 = 15, on the negative x
        // axis.
        Assert.Equal(-15f, body.angularVelocity.x, 3);
        Assert.Equal(0.15f, motion.GetFloat(Shader.PropertyToID("_MotionAmount")), 3);

        Host.Seconds(3f, ("UpArrow", 1));
        // Three more seconds would reach 195, but the body's maximum of 100 holds the spin at -100
        // and the motion amount at 0.25.
        Assert.Equal(100f, body.maxAngularVelocity);
        Assert.Equal(-100f, body.angularVelocity.x, 3);
        Assert.Equal(0.25f, motion.GetFloat("_MotionAmount"));

        Host.Seconds(0.5f, ("DownArrow", 1));
        // Half a second of DownArrow takes 60 * 0.5 = 30 off the spin: -100 + 30 = -70.
        Assert.Equal(-70f, body.angularVelocity.x, 3);

        // A second boot in the same process, here the game's, hands out other ids before the wheel runs.
        Host.Boot();
        motion = Wheel();
        Host.Seconds(0.25f, ("UpArrow", 1));
        Assert.Equal(0.15f, motion.GetFloat("_MotionAmount"), 3);
    }

    [Fact]
    public void TheSonarRingFollowsTheChargedAngle()
    {
        Host.Boot();
        Host.StartLevel();
        DrawSonar sonar = Kit.Player.GetAbility.DosageSonar.sonarAngle;
        Mesh mesh = sonar.GetComponent<MeshFilter>().mesh;
        Material material = sonar.GetComponent<MeshRenderer>().material;

        sonar.ViewAngle = 90;
        Host.Frames(1);
        Assert.Equal(90f, material.GetFloat("_Angle"));
        Assert.Equal(2f, mesh.vertices[0].magnitude, 3);
        Assert.Equal(1.9f, mesh.vertices[1].magnitude, 3);
        Assert.Equal(90, Array.FindAll(mesh.vertices, v => v != Vector3.zero).Length);

        sonar.ViewAngle = 400;
        Host.Frames(1);
        // At 90 degrees the count of non-zero vertices matches the angle one for one. An angle of
        // 400 is held at 363, both in the shader value and in that count.
        Assert.Equal(363f, material.GetFloat("_Angle"));
        Assert.Equal(363, Array.FindAll(mesh.vertices, v => v != Vector3.zero).Length);

        sonar.ViewAngle = 0;
        Host.Frames(1);
        Assert.All(mesh.triangles, index => Assert.Equal(0, index));
    }

    [Fact]
    public void ParticleToolsBlendPathsAndEndParticles()
    {
        Vector3 a = Vector3.zero, b = new Vector3(0, 2, 0), c = new Vector3(2, 0, 0), d = new Vector3(2, 2, 0);
        Assert.Equal(a, ParticleTools.GetPoint(a, b, c, d, 0));
        Assert.Equal(d, ParticleTools.GetPoint(a, b, c, d, 1));
        // These points fit a cubic Bezier curve: at t = 0.5 the point is 0.375 b + 0.375 c + 0.125
        // d = (1, 1, 0), with a at the origin.
        Assert.Equal(new Vector3(1, 1, 0), ParticleTools.GetPoint(a, b, c, d, 0.5f));

        Engine.Reset();
        ParticleSystem system = new GameObject("Sparks").AddComponent<ParticleSystem>();
        system.emission.SetBursts(new[] { new ParticleSystem.Burst { maxCount = 5 } });
        system.Play();
        // A burst of five is played, then every particle's remaining lifetime is set to zero. One
        // engine step later, no particles are left.
        ParticleTools.ResetParticles(system);
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[5];
        system.GetParticles(particles);
        Assert.All(particles, p => Assert.Equal(0f, p.remainingLifetime));
        Engine.Step(Host.FrameTime);
        Assert.Equal(0, system.particleCount);
    }

    [Fact]
    public void HelpersCompareAxisByAxisAndCountEnumNames()
    {
        Assert.True(Vector3.zero.Approximately(new Vector3(0.09f, -0.09f, 0.09f)));
        // A difference equal to the tolerance fails, while 0.09 on every axis passes with the
        // default tolerance.
        Assert.False(Vector3.zero.Approximately(new Vector3(0, 0, 0.1f), 0.1f));
        Assert.True(new Quaternion(0, 0, 0, 1).Approximately(new Quaternion(0.05f, 0, 0, 0), 0.1f));
        Assert.False(new Quaternion(0, 0, 0, 1).Approximately(new Quaternion(0, 0.2f, 0, 1), 0.1f));
        Assert.Equal(7, EnumerationHelper.Count<EAudioChannel>());
        Assert.Equal(3, EnumerationHelper.Count<EMenuInitializeScene>());
    }
}
