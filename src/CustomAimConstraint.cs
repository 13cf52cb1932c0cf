using UnityEngine;

public class CustomAimConstraint : MonoBehaviour
{
    [Header("Target Settings")]
    public Transform target; // The object we are aiming at

    [Header("Smoothing")]
    public bool smoothRotation = true;
    public float smoothSpeed = 5f;

    [Header("Axis Toggles")]
    public bool lockX = false;
    public bool lockY = false;
    public bool lockZ = false;

    // Stores the original rotation so locked axes stay perfectly still
    private Vector3 initialRotation;

    /// <summary>
    /// Locked axes keep the Euler angles captured here, not any rotation applied later.
    /// </summary>
    void Start()
    {
        if (target == null)
        {
            Debug.LogWarning("No target assigned to Aim Constraint on " + gameObject.name);
        }

        // Save the starting rotation
        initialRotation = transform.eulerAngles;
    }

    /// <summary>
    /// LateUpdate runs after Update, so the aim uses the target's position for this frame.
    /// </summary>
    void LateUpdate()
    {
        if (target == null) return;

        // 1. Calculate direction vector
        Vector3 directionToTarget = target.position - transform.position;

        // Prevent errors if target is exactly on top of the object
        if (directionToTarget != Vector3.zero)
        {
            // LookRotation uses world up. The zero check above avoids an undefined look direction.
            Quaternion targetRotation = Quaternion.LookRotation(directionToTarget);

            // 2. Extract Euler angles for easier axis locking
            Vector3 eulers = targetRotation.eulerAngles;

            // Apply original rotations if axis is locked
            float finalX = lockX ? initialRotation.x : eulers.x;
            float finalY = lockY ? initialRotation.y : eulers.y;
            float finalZ = lockZ ? initialRotation.z : eulers.z;

            // Rebuild the quaternion with locked axes
            Quaternion constrainedRotation = Quaternion.Euler(finalX, finalY, finalZ);

            // 3. Apply rotation
            if (smoothRotation)
            {
                // t = smoothSpeed * deltaTime depends on frame rate. For example, 5 * 0.02 turns
                // 10% of the remaining angle each frame. Slerp clamps t at 1.
                transform.rotation = Quaternion.Slerp(transform.rotation, constrainedRotation, smoothSpeed * Time.deltaTime);
            }
            else
            {
                transform.rotation = constrainedRotation;
            }
        }
    }
}
