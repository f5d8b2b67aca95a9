/*
 * Checks the AudioService singleton on a bare engine: it is found and initialized once when a
 * scene object carries it, and is logged as missing and reported null when none does. Test
 * parallelization is turned off for the assembly, because the tests reset and load the same static
 * engine.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SingletonTests
{
    [Fact]
    public void FindsTheOneServiceAndInitializesItOnce()
    {
        Engine.Reset();
        Engine.RegisterScenes(("Boot", () => new GameObject("Audio").AddComponent<AudioService>()));
        Engine.LoadFirstScene();

        AudioService service = AudioService.Instance;

        Assert.NotNull(service);
        Assert.Same(service, AudioService.Instance);
        Assert.Equal(14, Object.FindObjectsOfType<AudioSource>().Length);
    }

    [Fact]
    public void WithNoServiceLogsAndGivesNull()
    {
        Engine.Reset();
        Engine.RegisterScenes(("Empty", () => { }));
        Engine.LoadFirstScene();
        StringWriter log = new StringWriter();
        TextWriter before = System.Console.Error;
        // Standard error is redirected so the missing-singleton message can be read, and the
        // finally block restores it even if the assertion fails.
        System.Console.SetError(log);
        try
        {
            // A service destroyed with an earlier scene compares equal to null, as in Unity.
            Assert.True(AudioService.Instance == null);
        }
        finally { System.Console.SetError(before); }
        Assert.Contains("There is no singleton", log.ToString());
    }
}
