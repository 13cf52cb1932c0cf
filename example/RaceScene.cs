/*
 * Builds the whole race scene in code, in the order EngineLoop.Load later wakes it: the scene is
 * emptied, then come the managers, the road with its box and bone plane collider, the main camera
 * and the two cars. BuildCar gives each car its rigidbody, model, four wheels, effect emitters,
 * camera operator rig and driver head, and fills the controller's private fields by name through
 * EngineLoop.Set. Once both cars exist, the constructor links them so that each operator and head
 * targets the other car's focus point. It also wires the two stream counters into the viewer
 * comparer. The public arrays, index 0 for blue and 1 for red, let the host read any part.
 */
using UnityEngine;

/// <summary>
/// The race scene as a designer would build it in the editor: a road, a main camera, the managers and two
/// cars, each with its camera operator filming the other car and a driver's head aimed at it.
/// </summary>
public class RaceScene
{
    /// <summary>
    /// The road sits on layer 8, so the ground masks given to the cars are 1 &lt;&lt; 8 = 256,
    /// which matches the road and nothing else.
    /// </summary>
    public const int RoadLayer = 8;
    public const int CarLayer = 9;

    public readonly RaceManager Manager;
    public readonly GameObject Road;
    public readonly DynamicBonePlaneCollider RoadPlane;
    public readonly PointComparer Viewers;
    public readonly AutoScrollCarController[] Cars = new AutoScrollCarController[2];
    public readonly Transform[] Models = new Transform[2];
    public readonly Transform[][] Wheels = new Transform[2][];
    public readonly ParticleSystem[] GroundParticles = new ParticleSystem[2];
    public readonly TrailRenderer[] GroundTrails = new TrailRenderer[2];
    public readonly ParticleSystem[] GroundHits = new ParticleSystem[2];
    public readonly ParticleSystem[] ViewsUp = new ParticleSystem[2];
    public readonly ParticleSystem[] ViewsDown = new ParticleSystem[2];
    public readonly CarCameraController[] Operators = new CarCameraController[2];
    public readonly PointCounter[] Streams = new PointCounter[2];
    public readonly CustomAimConstraint[] Heads = new CustomAimConstraint[2];

    /// <summary>Builds the scene; <see cref="EngineLoop.Load"/> then starts it.</summary>
    public RaceScene()
    {
        // This must come first: it empties the component list, so every component added below
        // belongs to this scene and is woken in the order it is added here.
        EngineLoop.NewScene();
        Manager = new GameObject("Race Manager").AddComponent<RaceManager>();
        new GameObject("Sound Manager").AddComponent<SoundManager>();
        Viewers = new GameObject("Viewers").AddComponent<PointComparer>();
        // The score starts midway between its blue end (0) and its red end (1).
        Viewers.Score = 0.5f;
        Viewers.viewerChangeSpeed = 0.1f;

        Road = new GameObject("Road") { layer = RoadLayer };
        // A 1-unit-tall box centred at y -0.5 has its top face at y 0, the surface the cars drive
        // on.
        Road.transform.position = new Vector3(0f, -0.5f, 0f);
        Road.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 200f);
        RoadPlane = Road.AddComponent<DynamicBonePlaneCollider>();
        RoadPlane.m_Direction = DynamicBoneColliderBase.Direction.Y;
        // The centre is half the road's height above its middle, the height of the top face.
        RoadPlane.m_Center = new Vector3(0f, 0.5f, 0f);
        RoadPlane.m_Bound = DynamicBoneColliderBase.Bound.Outside;

        GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
        mainCamera.AddComponent<Camera>();
        mainCamera.transform.position = new Vector3(0f, 4f, -10f);
        mainCamera.transform.rotation = Quaternion.Euler(15f, 0f, 0f);

        GameObject spark = new GameObject("Spark");
        AudioClip engine = new AudioClip { name = "engine" };
        AudioClip[] hits = { new AudioClip { name = "hit 1" }, new AudioClip { name = "hit 2" } };
        for (int i = 0; i < 2; i++)
        {
            BuildCar(i, spark, engine, hits);
        }
        for (int i = 0; i < 2; i++)
        {
            // The index 1 - i picks the other car, so both cars must already be built when this
            // loop runs.
            Operators[i].pointToFollow = Cars[1 - i].CameraFocusTransform;
            Heads[i].target = Cars[1 - i].CameraFocusTransform;
        }
        Viewers.bluePointCounter = Streams[0];
        Viewers.redPointCounter = Streams[1];
        // The cars array must be set before Load, because the manager's Awake reads it.
        EngineLoop.Set(Manager, "cars", Cars);
    }

    private void BuildCar(int index, GameObject spark, AudioClip engine, AudioClip[] hits)
    {
        GameObject car = new GameObject(index == 0 ? "Blue Car" : "Red Car") { layer = CarLayer };
        // The car's box is 1 unit tall, so starting at y 1.5 puts its bottom 1 unit above the
        // road, and it drops onto the road.
        car.transform.position = new Vector3(index == 0 ? -1.4f : 1.4f, 1.5f, 0f);
        Rigidbody body = car.AddComponent<Rigidbody>();
        car.AddComponent<BoxCollider>().size = new Vector3(1.8f, 1f, 4f);
        AutoScrollCarController controller = car.AddComponent<AutoScrollCarController>();
        Cars[index] = controller;

        Models[index] = Child("Model", car.transform, Vector3.zero).transform;
        Transform[] wheels = Wheels[index] = new Transform[4];
        for (int w = 0; w < 4; w++)
        {
            // The first two are the front, steering wheels.
            wheels[w] = Child("Wheel", Models[index], new Vector3(w % 2 == 0 ? -0.8f : 0.8f, -0.3f, w < 2 ? 1.3f : -1.3f)).transform;
        }
        GroundParticles[index] = Child("Dust", car.transform, new Vector3(0f, -0.5f, -2f)).AddComponent<ParticleSystem>();
        GroundTrails[index] = Child("Skid Trail", car.transform, new Vector3(0f, -0.5f, -2f)).AddComponent<TrailRenderer>();
        GroundHits[index] = Child("Ground Hit", car.transform, new Vector3(0f, -0.5f, 0f)).AddComponent<ParticleSystem>();
        ViewsUp[index] = Child("Views Up", car.transform, Vector3.up * 2f).AddComponent<ParticleSystem>();
        ViewsDown[index] = Child("Views Down", car.transform, Vector3.up * 2f).AddComponent<ParticleSystem>();
        controller.CameraFocusTransform = Child("Camera Focus", car.transform, Vector3.up * 0.5f).transform;

        // The rig holds the operator script. Its child lens holds the Camera and the stream
        // counter, so the camera can be turned apart from the rig.
        GameObject rig = Child("Camera Operator", car.transform, Vector3.up * 1.2f);
        GameObject lens = Child("Camera", rig.transform, Vector3.zero);
        Operators[index] = rig.AddComponent<CarCameraController>();
        Operators[index].carController = controller;
        Operators[index].cam = lens.AddComponent<Camera>();
        // The lens starts zoomed fully out, at the operator's maxFOV.
        Operators[index].cam.fieldOfView = Operators[index].maxFOV;
        Streams[index] = lens.AddComponent<PointCounter>();
        Streams[index].cam = Operators[index];

        Heads[index] = Child("Driver Head", car.transform, new Vector3(0f, 0.8f, 0.3f)).AddComponent<CustomAimConstraint>();
        Heads[index].lockX = true;

        // These fields are set by name through reflection, so a misspelt or renamed field throws
        // MissingFieldException while the scene is built.
        EngineLoop.Set(controller, "carRigidbody", body);
        EngineLoop.Set(controller, "carTransform", car.transform);
        EngineLoop.Set(controller, "carModelTransform", Models[index]);
        EngineLoop.Set(controller, "wheelTransforms", wheels);
        EngineLoop.Set(controller, "groundLayer", (LayerMask)(1 << RoadLayer));
        EngineLoop.Set(controller, "realGroundLayer", (LayerMask)(1 << RoadLayer));
        EngineLoop.Set(controller, "groundParticles", new[] { GroundParticles[index] });
        EngineLoop.Set(controller, "groundTrails", new[] { GroundTrails[index] });
        EngineLoop.Set(controller, "collisionParticlePrefab", spark);
        EngineLoop.Set(controller, "collisionWithGroundParticle", GroundHits[index]);
        EngineLoop.Set(controller, "viewsUpParticle", ViewsUp[index]);
        EngineLoop.Set(controller, "viewsDownParticle", ViewsDown[index]);
        EngineLoop.Set(controller, "pointsCalc", Viewers);
        EngineLoop.Set(controller, "carIdleAudioClip", engine);
        EngineLoop.Set(controller, "hitSounds", hits);
    }

    private static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        // The parent is set before the local position, so the offset is taken from the parent and
        // moves with the car.
        child.transform.parent = parent;
        child.transform.localPosition = localPosition;
        return child;
    }
}
