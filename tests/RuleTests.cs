/*
 * Checks the rules under the race through the helpers of RaceTests, brought in with using static.
 * Several tests set private fields with EngineLoop.Set before the scene loads, so the change holds
 * from the first frame. SettledCameraFollowingAMark gives the camera and stream tests a common
 * start: the race after four seconds, with car 0's camera following a bare mark. Console output is
 * captured with Printed, and matching lines are counted.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static RaceTests;

/// <summary>The rules, branches and error paths that the race rests on.</summary>
public class RuleTests
{
    [Fact]
    public void SpeedRisesFallsDecaysAndKeepsItsFloor()
    {
        RaceScene scene = Load();
        // From 10, two seconds of i reach 20, or 5 per second. After that, a second of k takes off
        // 3, a second without keys takes off 1, and four more seconds of k stop at the floor of
        // 10.
        Run(100, "i");
        Assert.Equal(20f, scene.Cars[1].GetCurrentSpeed(), 2);
        Run(50, "k");
        Assert.Equal(17f, scene.Cars[1].GetCurrentSpeed(), 2);
        Run(50);
        Assert.Equal(16f, scene.Cars[1].GetCurrentSpeed(), 2);
        Run(200, "k");
        Assert.Equal(10f, scene.Cars[1].GetCurrentSpeed());

        // Half the stick accelerates at half the rate.
        HeldInput.LeftStick = new Vector2(0f, 0.5f);
        Run(50);
        Assert.Equal(12.5f, scene.Cars[0].GetCurrentSpeed(), 2);
    }

    [Fact]
    public void OnlyPlayersZeroAndOneWithInputOnReadKeys()
    {
        // The manager's cars array gets car 1 a second time as a third entry.
        RaceScene scene = Load(s => EngineLoop.Set(s.Manager, "cars", new[] { s.Cars[0], s.Cars[1], s.Cars[1] }));
        Run(50, "w");
        scene.Cars[0].InputDisabled = true;
        Run(50, "w", "d", "i", "j", "upArrow");

        // Car 0 rose to 15 on w. With its input off it decays by 1 to 14 and keeps its start x of
        // -1.4 despite w and d. Car 1 ignores i, j and upArrow and stays at 10 and x 1.4.
        Assert.Equal(14f, scene.Cars[0].GetCurrentSpeed(), 2);
        Assert.Equal(-1.4f, scene.Cars[0].transform.position.x, 3);
        Assert.Equal(10f, scene.Cars[1].GetCurrentSpeed());
        Assert.Equal(1.4f, scene.Cars[1].transform.position.x, 3);
    }

    [Fact]
    public void InitiatorIsPushedLessAndSoundsOncePerCooldown()
    {
        // Car 0's hitSoundCooldown is set to 1 s before loading.
        RaceScene scene = Load(s => EngineLoop.Set(s.Cars[0], "hitSoundCooldown", 1f));
        Run(200);
        string printed = Printed(() =>
        {
            Run(60, "d");
            // Each car's offset points away from the other, and car 0, which steered into car 1,
            // is pushed the smaller distance.
            Assert.True(scene.Cars[0].GetCollisionOffset().x < 0f && scene.Cars[1].GetCollisionOffset().x > 0f);
            Assert.True(scene.Cars[0].GetCollisionOffset().magnitude < scene.Cars[1].GetCollisionOffset().magnitude);
            // Part and hit again 0.6 s after the first hit, then once more 1.7 s after it.
            Run(4, "a");
            Run(50, "d");
            Run(4, "a");
            Run(20, "d");
        });

        // There are three contacts but two sounds. The hit 0.6 s after the first falls inside the
        // 1 s cooldown; the one at 1.7 s does not.
        Assert.Equal(3, Count(printed, "Car 0 collided with Car 1"));
        Assert.Equal(2, Count(printed, @"\[sound\]"));
    }

    [Fact]
    public void NearEqualHitsAreReducedAndSoundNeither()
    {
        Load();
        Run(200);
        // Both cars steer into each other at once. Each reports strength 5, and neither makes a
        // sound or a spark.
        string printed = Printed(() => Run(40, "d", "j"));

        Assert.Equal(1, Count(printed, "Car 0 collided with Car 1 with strength 5 "));
        Assert.Equal(1, Count(printed, "Car 1 collided with Car 0 with strength 5 "));
        Assert.Equal(0, Count(printed, @"\[sound\]|\[spawn\]"));
    }

    [Theory]
    [InlineData(0.05f)]
    [InlineData(1f)]
    public void LandingSquashFollowsTheFallSpeedUpToItsCap(float intensity)
    {
        float fallSpeed = 0f;
        float squash = 0f;
        RaceScene scene = Load(s => EngineLoop.Set(s.Cars[0], "landingSquashIntensity", intensity));
        // The strength passed to the handler is taken as the fall speed, and the squash is read
        // from the model's y scale at that same moment.
        scene.Cars[0].OnCarCollision += strength =>
        {
            fallSpeed = strength;
            squash = 1f - scene.Models[0].localScale.y;
        };
        Run(20);

        Assert.InRange(fallSpeed, 3f, 6f);
        // Squash is the fall speed times the intensity, capped at 0.3. For a fall speed of 4,
        // intensity 0.05 gives 0.2 and intensity 1 gives the cap of 0.3.
        Assert.Equal(Mathf.Min(fallSpeed * intensity, 0.3f), squash, 4);
    }

    [Fact]
    public void GroundEffectsOnlyOnRealGround()
    {
        // With layer 3 set as car 0's real ground, car 0 still lands at y 0.5 but shows no ground
        // particles or trail, while car 1 does.
        RaceScene scene = Load(s => EngineLoop.Set(s.Cars[0], "realGroundLayer", (LayerMask)(1 << 3)));
        Run(50);

        Assert.Equal(0.5f, scene.Cars[0].transform.position.y, 2);
        Assert.False(scene.GroundParticles[0].emission.enabled || scene.GroundTrails[0].emitting);
        Assert.True(scene.GroundParticles[1].emission.enabled && scene.GroundTrails[1].emitting);
    }

    /// <summary>The race once settled, with car 0's camera following a mark instead of the other car.</summary>
    private static Transform SettledCameraFollowingAMark(out RaceScene scene)
    {
        scene = Load();
        Run(200);
        Transform mark = new GameObject("Mark").transform;
        scene.Operators[0].pointToFollow = mark;
        return mark;
    }

    [Fact]
    public void CameraSeesOnlyAheadAndItsShakeEnds()
    {
        Transform mark = SettledCameraFollowingAMark(out RaceScene scene);
        CarCameraController camera = scene.Operators[0];
        // Five units along the camera's forward counts as seen, and five units behind does not.
        mark.position = camera.transform.position + camera.transform.forward * 5f;
        Assert.True(camera.TargetSeen);
        mark.position = camera.transform.position - camera.transform.forward * 5f;
        Assert.False(camera.TargetSeen);

        // A shake started with Shake(0f) is over after 101 frames, and a bump's shake after 24.
        camera.Shake(0f);
        Assert.True(camera.IsShaking);
        Run(101);
        Assert.False(camera.IsShaking);
        camera.BumpCamera();
        Assert.True(camera.IsShaking);
        Run(24);
        Assert.False(camera.IsShaking);
    }

    [Fact]
    public void StreamIsCappedPerPenaltyAndFallsWhileUnseen()
    {
        Transform mark = SettledCameraFollowingAMark(out RaceScene scene);
        CarCameraController camera = scene.Operators[0];
        mark.position = camera.transform.position + camera.transform.forward * 8f;
        // With the mark 8 units ahead, quality settles at 0.8 within two frames. A shake brings it
        // to 0.6, another 0.2 off.
        Run(2);
        Assert.Equal(0.8f, scene.Streams[0].streamQuality);
        camera.Shake(0f);
        Run(1);
        Assert.Equal(0.6f, scene.Streams[0].streamQuality);

        // With the mark behind, quality falls by 0.01 in a frame. At that rate 70 more frames
        // would take off 0.7, more than the 0.59 left, so it ends at the floor of 0.
        mark.position = camera.transform.position - camera.transform.forward * 3f;
        Run(1);
        Assert.Equal(0.59f, scene.Streams[0].streamQuality, 4);
        Run(70);
        Assert.Equal(0f, scene.Streams[0].streamQuality);
    }

    [Fact]
    public void ViewersHoldOnATieAndStayWithinZeroToOne()
    {
        RaceScene scene = Load();
        Run(200);
        float score = scene.Viewers.Score;
        Run(50);
        // With both streams steady, the score holds for 50 frames.
        Assert.Equal(score, scene.Viewers.Score);

        // A disabled behaviour is not updated, so the zero quality stands, and ten seconds bring
        // the score down to its floor of 0.
        scene.Streams[1].enabled = false;
        scene.Streams[1].streamQuality = 0f;
        Run(500);
        Assert.Equal(0f, scene.Viewers.Score);
    }

    [Fact]
    public void AimKeepsLockedStartAnglesAndWarnsWithoutATarget()
    {
        RaceScene scene = Load(s =>
        {
            s.Heads[0].transform.rotation = Quaternion.Euler(10f, 0f, 0f);
            s.Heads[1].transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            s.Heads[1].target = null;
        });
        string printed = Printed(() => Run(100));

        // Head 0 keeps its locked starting pitch of 10 while it turns to yaw 96.1. Head 1, with no
        // target, keeps its 30 degree yaw and warns once in 100 frames.
        Assert.Equal(10f, scene.Heads[0].transform.eulerAngles.x, 2);
        Assert.Equal(96.1f, scene.Heads[0].transform.eulerAngles.y, 1);
        Assert.Equal(30f, scene.Heads[1].transform.eulerAngles.y, 3);
        Assert.Equal(1, Count(printed, "Warning: No target assigned to Aim Constraint on Driver Head"));
    }

    [Fact]
    public void PlaneColliderMovesParticlesFromTheWrongSideOfEachAxis()
    {
        Load();
        DynamicBonePlaneCollider plane = new GameObject("Plane").AddComponent<DynamicBonePlaneCollider>();
        plane.transform.position = new Vector3(1f, 2f, 3f);
        // Turned so that its right is world back and its forward world right.
        plane.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        plane.m_Center = new Vector3(0f, 0f, 0.5f);
        // The center (0, 0, 0.5) turned by 90 degrees of yaw becomes (0.5, 0, 0), so the plane
        // passes through (1, 2, 3) + (0.5, 0, 0) = (1.5, 2, 3) for every axis.
        Vector3 onPlane = new Vector3(1.5f, 2f, 3f);
        // These are the plane's local x, y and z axes in world space under that turn, one for each
        // Direction value in order.
        Vector3[] normals = { new Vector3(0f, 0f, -1f), Vector3.up, new Vector3(1f, 0f, 0f) };

        for (int axis = 0; axis < 3; axis++)
        {
            foreach (DynamicBoneColliderBase.Bound bound in new[] { DynamicBoneColliderBase.Bound.Outside, DynamicBoneColliderBase.Bound.Inside })
            {
                plane.m_Direction = (DynamicBoneColliderBase.Direction)axis;
                plane.m_Bound = bound;
                // Prepare is called again after each change of direction or bound, before Collide.
                plane.Prepare();
                // For Outside the wrong side is 0.3 against the axis, and Inside flips it.
                float wrongSide = bound == DynamicBoneColliderBase.Bound.Outside ? -0.3f : 0.3f;
                Vector3 wrong = onPlane + normals[axis] * wrongSide;
                Vector3 right = onPlane - normals[axis] * wrongSide;

                // The wrong point lands exactly on the plane, with no offset from the 0.1 radius.
                // The right point is left unchanged and Collide returns false.
                Assert.True(plane.Collide(ref wrong, 0.1f));
                Assert.True(wrong == onPlane, $"{plane.m_Direction} {bound}: {wrong}");
                Assert.False(plane.Collide(ref right, 0.1f));
                Assert.True(right == onPlane - normals[axis] * wrongSide);
            }
        }
    }
}
