/*
 * Drives the race scene frame by frame through EngineLoop and checks each feature by its state and
 * its printed lines. Load builds a RaceScene, lets a test change it before EngineLoop.Load and
 * returns it. Run holds the named keys in HeldInput for a number of steps, then releases them all.
 * Printed captures what an action writes to the console, and Count tallies regular-expression
 * matches in that text. With the Time stub's fixed 0.02 s step, 50 frames span one second.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine and its scene are one per process, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test per feature, through the race scene and the engine loop as the example joins them.</summary>
public class RaceTests
{
    internal static RaceScene Load(Action<RaceScene> setUp = null)
    {
        RaceScene scene = new RaceScene();
        // setUp runs before EngineLoop.Load is called, so a change such as turning off a head's
        // smooth rotation is in place when the scene loads.
        setUp?.Invoke(scene);
        EngineLoop.Load();
        return scene;
    }

    internal static void Run(int frames, params string[] keys)
    {
        // Keys are added to whatever HeldInput already holds, and all of them are cleared at the
        // end, so a key never carries into the next Run. HeldInput.LeftStick is not touched here.
        HeldInput.Keys.UnionWith(keys);
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Step();
        }
        HeldInput.Keys.Clear();
    }

    /// <summary>What the action prints.</summary>
    internal static string Printed(Action action)
    {
        // The previous writer is put back in finally, so a failing assertion inside the action
        // still leaves the console as it was.
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    /// <summary>
    /// pattern is a regular expression, which is why callers escape brackets and parentheses, as in
    /// \[sound\].
    /// </summary>
    internal static int Count(string text, string pattern) => Regex.Matches(text, pattern).Count;

    [Fact]
    public void Drive()
    {
        RaceScene scene = Load();
        Run(50);
        // The pitch is read after a second with no keys held, so the later comparison shows that
        // accelerating with w raises it.
        float pitch = scene.Cars[0].GetComponent<AudioSource>().pitch;
        Run(50, "w");
        // Car 1, with no input, stays at 10 (checked below), so one second of w adds 5 to car 0's
        // speed.
        Assert.Equal(15f, scene.Cars[0].GetCurrentSpeed(), 2);
        Assert.True(scene.Cars[0].GetComponent<AudioSource>().pitch > pitch);
        // The wheels sit on the road: half the body's height below the model, raised by wheelYOffset.
        Assert.Equal(-0.4f, scene.Wheels[0][3].localPosition.y, 3);
        Quaternion backWheel = scene.Wheels[0][3].localRotation;
        Run(50, "a");

        Assert.True(scene.Cars[0].transform.position.x < -2f);
        Assert.InRange(scene.Models[0].eulerAngles.z, 20f, 26f);
        Assert.NotEqual(backWheel.x, scene.Wheels[0][3].localRotation.x);
        // The axles: the front wheels steer 30 degrees to the left, the back ones keep straight.
        Assert.Equal(0.5f, (scene.Wheels[0][0].localRotation * new Vector3(1f, 0f, 0f)).z, 3);
        Assert.Equal(0f, (scene.Wheels[0][3].localRotation * new Vector3(1f, 0f, 0f)).z, 3);
        // Car 1 keeps speed 10 and its start x of 1.4 through w and a, so those keys move car 0
        // alone.
        Assert.Equal(10f, scene.Cars[1].GetCurrentSpeed());
        Assert.Equal(1.4f, scene.Cars[1].transform.position.x, 2);
    }

    [Fact]
    public void GroundAndLanding()
    {
        RaceScene scene = Load();
        // One frame in, emission is expected off. The landing comes within the next 15 frames,
        // when the squash, hit effect, shake and ground effects are all checked.
        Run(1);
        Assert.False(scene.GroundParticles[0].emission.enabled);
        Run(15);

        Assert.True(scene.Models[0].localScale.y < 0.9f);
        Assert.True(scene.GroundHits[0].isPlaying);
        Assert.True(scene.Operators[0].IsShaking);
        Assert.True(scene.GroundParticles[0].emission.enabled && scene.GroundTrails[0].emitting);
        Run(50);
        Assert.Equal(1f, scene.Models[0].localScale.y, 3);
        Assert.Equal(0.5f, scene.Cars[0].transform.position.y, 2);
    }

    [Fact]
    public void CarAgainstCar()
    {
        RaceScene scene = Load();
        // 200 frames let both cars land and settle before car 0 steers with d toward car 1.
        Run(200);
        string printed = Printed(() => Run(60, "d"));

        // The trailing space makes the strength match whole, so 3 cannot match a longer number
        // such as 3.5. Each car prints its own line, but one contact gives a single sound and a
        // single spark.
        Assert.Equal(1, Count(printed, "Car 0 collided with Car 1 with strength 3 "));
        Assert.Equal(1, Count(printed, "Car 1 collided with Car 0 with strength 7.5 "));
        Assert.Equal(1, Count(printed, @"\[sound\] hit"));
        Assert.Equal(1, Count(printed, @"\[spawn\] Spark\(Clone\)"));
        Assert.True(scene.Operators[0].IsShaking && scene.Operators[1].IsShaking);
        Assert.True(scene.Streams[0].streamQuality <= 0.8f && scene.Streams[1].streamQuality <= 0.8f);
        Assert.True(scene.Cars[1].transform.position.x - scene.Cars[0].transform.position.x >= 1.8f - 1e-3f);
    }

    [Fact]
    public void CameraOperator()
    {
        RaceScene scene = Load();
        Run(50);
        float yaw = scene.Operators[0].transform.eulerAngles.y;
        // The car sliding sideways slows the turn but does not stop it.
        Run(25, "a");
        Assert.True(scene.Operators[0].transform.eulerAngles.y > yaw + 8f);
        Run(100);

        Assert.Equal(90f, scene.Operators[0].transform.eulerAngles.y, 1);
        Assert.True(scene.Operators[0].TargetSeen);
        Assert.True(scene.Operators[0].cam.fieldOfView < 80f);
        Assert.False(scene.Operators[0].IsShaking);
        scene.Operators[0].BumpCamera();
        Assert.True(scene.Operators[0].IsShaking);
        // The bump's tilt ends with its shake.
        Run(30);
        // This is exact equality, so any tilt left after the shake ends would fail the test.
        Assert.True(scene.Operators[0].cam.transform.localRotation * Vector3.forward == Vector3.forward);
    }

    [Fact]
    public void StreamQuality()
    {
        RaceScene scene = Load();
        Run(150);
        // Quality is full with no shake. A bump on camera 0 caps stream 0 at 0.8 within five
        // frames and leaves stream 1 untouched.
        Assert.Equal(1f, scene.Streams[0].streamQuality);
        scene.Operators[0].BumpCamera();
        Run(5);

        Assert.Equal(0.8f, scene.Streams[0].streamQuality);
        Assert.Equal(1f, scene.Streams[1].streamQuality);
    }

    [Fact]
    public void Viewers()
    {
        RaceScene scene = Load();
        Run(150);
        float score = scene.Viewers.Score;
        scene.Operators[0].BumpCamera();
        Run(10);

        // The bump on camera 0 raises the score, and the up indicator lights for stream 1 and the
        // down one for stream 0; both go dark within 50 more frames.
        Assert.True(scene.Viewers.Score > score);
        Assert.True(scene.ViewsUp[1].isPlaying && scene.ViewsDown[0].isPlaying);
        Assert.False(scene.ViewsUp[0].isPlaying || scene.ViewsDown[1].isPlaying);
        Run(50);
        Assert.False(scene.ViewsUp[1].isPlaying || scene.ViewsDown[0].isPlaying);
    }

    [Fact]
    public void AimConstraint()
    {
        RaceScene scene = Load(s => s.Heads[1].smoothRotation = false);
        Run(1);
        // With smooth rotation turned off before loading, head 1 faces yaw 264 after a single
        // frame.
        Assert.Equal(264f, scene.Heads[1].transform.eulerAngles.y, 0);
        Run(100);

        // Head 0, left smoothing, reaches yaw 96.1 after 100 more frames and keeps a pitch of 0.
        Assert.Equal(96.1f, scene.Heads[0].transform.eulerAngles.y, 1);
        Assert.Equal(0f, scene.Heads[0].transform.eulerAngles.x, 2);
    }

    [Fact]
    public void PlaneCollider()
    {
        RaceScene scene = Load();
        Vector3 below = new Vector3(3f, -1f, 2f);
        Vector3 above = new Vector3(3f, 1f, 2f);
        // Prepare comes before Collide, as it does in the plane test of RuleTests after each
        // change of direction or bound.
        scene.RoadPlane.Prepare();

        // The point at y -1 is moved to y 0, not 0.1, so the 0.1 radius adds no offset; the point
        // at y 1 is on the free side and is left as it was.
        Assert.True(scene.RoadPlane.Collide(ref below, 0.1f));
        Assert.Equal(new Vector3(3f, 0f, 2f), below);
        Assert.False(scene.RoadPlane.Collide(ref above, 0.1f));
        Assert.Equal(new Vector3(3f, 1f, 2f), above);
    }

    [Fact]
    public void RaceSetUp()
    {
        RaceScene scene = Load();
        Run(50, "i", "upArrow");

        Assert.Equal(15f, scene.Cars[1].GetCurrentSpeed(), 2);
        Assert.Equal(15f, scene.Cars[0].GetCurrentSpeed(), 2);
        Run(50, "w");
        Assert.Equal(14f, scene.Cars[1].GetCurrentSpeed(), 2);
        // The private raceManager field is read by reflection to check that car 1 was handed the
        // scene's manager.
        Assert.Same(scene.Manager, typeof(AutoScrollCarController).GetField("raceManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(scene.Cars[1]));
    }

    [Fact]
    public void EditorGizmos()
    {
        RaceScene scene = Load();
        Run(50);
        EngineLoop.DrawGizmos(scene.Road);

        // Each drawing is recorded as a string ending in its color's text, so colors are matched
        // with EndsWith.
        Assert.Equal(2, Gizmos.Drawn.Count(drawn => drawn.StartsWith("ray from") && drawn.EndsWith(Color.blue.ToString())));
        Assert.Equal(4, Gizmos.Drawn.Count(drawn => drawn.StartsWith("wire sphere") && drawn.EndsWith(Color.green.ToString())));
        Assert.Equal(2, Gizmos.Drawn.Count(drawn => drawn.StartsWith("line") && drawn.EndsWith(Color.cyan.ToString())));
        Assert.Contains("line from (0.00, 0.00, 0.00) to (0.00, 1.00, 0.00) " + Color.yellow, Gizmos.Drawn);
    }
}
