using UnityEngine;

public class CarCameraController : MonoBehaviour
{
    [Header("References")]
    public Transform pointToFollow;
    public AutoScrollCarController carController;
    public Camera cam;

    [Header("Human Rotation Feel (Body Yaw)")]
    public float maxAngularSpeed = 50f; // deg/sec
    public float reactionStrength = 6f;
    public float overshootAmount = 9f; // degrees
    public float movementDisruption = 1.2f;

    [Header("Zoom (Human, Searching)")]
    public float minFOV = 65f;
    public float maxFOV = 85f;
    public float zoomReaction = 2f;
    public float zoomDamping = 2.5f;
    public float lostTargetZoomOutSpeed = 1.5f;

    [Header("Impact Bump")]
    public float maxImpactAngle = 15f;

    [Header("Shake")]
    public float shakePositionAmount = 0.08f;
    public float shakeRotationAmount = 0.3f;
    public float shakeDecay = 1.5f;

    // Internal state
    private float zoomVelocity;
    private float shakeTime;
    private Vector3 cameraBaseLocalPos;
    private Quaternion cameraBaseLocalRot;
    private Vector3 lastCarPos;

    public float DistanceToTarget;

    public bool TargetSeen => IsVisible(cam, pointToFollow);
    public bool IsShaking => shakeTime > 0;

    void Awake()
    {
        // Shake and bump offsets are applied relative to this pose, so they never accumulate.
        cameraBaseLocalPos = cam.transform.localPosition;
        cameraBaseLocalRot = cam.transform.localRotation;
        lastCarPos = transform.position;

        if (carController)
        {
            carController.OnCarCollision += Shake;
        }
    }

    void LateUpdate()
    {
        if (!pointToFollow) return;

        DistanceToTarget = Vector3.Distance(transform.position, pointToFollow.position);
        // -------- Disruption Estimation (Car Velocity) --------
        float carSpeed = (transform.position - lastCarPos).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
        lastCarPos = transform.position;
        // With movementDisruption 1.2, a speed of 0.83 units/s gives half disruption. It nears 1 but
        // never reaches it, so a moving operator still turns, only slower.
        float disruption = carSpeed * movementDisruption / (1f + carSpeed * movementDisruption);

        // -------- Rotation: HUMAN IMPERFECT YAW --------
        Vector3 toTarget = (pointToFollow.position - transform.position);
        // Flattened so the body turns only in yaw.
        toTarget.y = 0f;

        if (toTarget.sqrMagnitude > 0.001f)
        {
            Quaternion targetRot = Quaternion.LookRotation(toTarget);

            // Small intentional imperfection
            float overshoot = Mathf.Sin(Time.time * reactionStrength) * overshootAmount * disruption;
            targetRot *= Quaternion.Euler(0f, overshoot, 0f);

            // Limit rotation speed (head doesn’t snap)
            float limitedStep = maxAngularSpeed * Time.deltaTime * (1f - disruption);
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation,
                targetRot,
                limitedStep
            );
        }

        // -------- Zoom: HUMAN SEARCH BEHAVIOR --------
        float desiredFOV;

        if (TargetSeen)
        {
            // Zoom in steadily (like scanning)
            desiredFOV = Mathf.Lerp(maxFOV, minFOV, 1f - disruption);
        }
        else
        {
            // Gradually zoom out when losing target
            desiredFOV = Mathf.MoveTowards(
                cam.fieldOfView,
                maxFOV,
                lostTargetZoomOutSpeed * Time.deltaTime
            );
        }

        // Human-fast reaction (not cinematic)
        zoomVelocity = Mathf.Lerp(
            zoomVelocity,
            desiredFOV - cam.fieldOfView,
            Time.deltaTime * zoomReaction
        );

        // Slight overshoot damping
        zoomVelocity *= Mathf.Exp(-zoomDamping * Time.deltaTime);

        cam.fieldOfView += zoomVelocity * Time.deltaTime;
        cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, minFOV, maxFOV);

        // -------- Impact Shake (Perlin Noise) --------
        if (shakeTime > 0f)
        {
            // Perlin output in 0..1 is remapped to -1..1. Sampling separate axes keeps x and y
            // independent.
            float px = (Mathf.PerlinNoise(Time.time * 18f, 0f) - 0.5f) * 2f;
            float py = (Mathf.PerlinNoise(0f, Time.time * 18f) - 0.5f) * 2f;

            // The offset scales with shakeTime, so the shake fades as it decays. A Shake value of
            // 1.5 to 3 lasts 1 to 2 s at decay 1.5.
            cam.transform.localPosition = cameraBaseLocalPos + new Vector3(px, py, 0) * shakePositionAmount * shakeTime;

            shakeTime -= Time.deltaTime * shakeDecay;
        }
        else
        {
            // Reset to exactly 0 so IsShaking reports false and the camera returns to its base
            // position and rotation, dropping a bump's tilt.
            shakeTime = 0f;
            cam.transform.localPosition = cameraBaseLocalPos;
            cam.transform.localRotation = cameraBaseLocalRot;
        }
    }

    bool IsVisible(Camera camera, Transform obj)
    {
        Vector3 v = camera.WorldToViewportPoint(obj.position);
        // z > 0 rejects points behind the camera, which would otherwise project into 0..1.
        return v.z > 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1;
    }

    [ContextMenu("Bump")]
    public void BumpCamera()
    {
        Vector3 random = Random.onUnitSphere;
        random.z = Mathf.Abs(random.z);

        Quaternion shakeRot = Quaternion.Euler(random.x * maxImpactAngle, random.y * maxImpactAngle, 0);

        // Applied relative to the base rotation, so repeated bumps replace the previous one
        // instead of adding to it.
        cam.transform.localRotation = cameraBaseLocalRot * shakeRot;
        // Adds 0.7, capped at 1, but never cuts a longer shake short.
        shakeTime = Mathf.Max(shakeTime, Mathf.Clamp01(shakeTime + 0.7f));
    }

    [ContextMenu("Shake")]
    public void Shake(float _strength) // _strength doesn't do anything
    {
        shakeTime = Random.Range(1.5f, 3f);
    }
}
