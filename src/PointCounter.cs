/*
 * Raises streamQuality while the camera sees its target and lowers it otherwise, keeping it in
 * 0..1.
 */
using UnityEngine;

public class PointCounter : MonoBehaviour
{
    public CarCameraController cam;

    // ---- Profile Settings ----
    [Header("Quality Adjustment Settings")]
    public float increaseSpeed = 0.7f;
    public float decreaseSpeed = 0.5f;
    [Range(0f, 1f)] public float minQualityWhenTargetVisible = 0.3f;
    public float maxQualityIfOneBadStuff = 0.8f;
    public float maxQualityIfTwoBadStuff = 0.6f;

    [Range(0f, 1f)] public float streamQuality = 1f;

    private void Update()
    {
        if (cam.TargetSeen)
        {
            streamQuality += increaseSpeed * Time.deltaTime;

            // Shaking and a distance over 5.5 each count as one bad condition: both cap quality at
            // 0.6 by default, either alone at 0.8, so a value of 0.9 drops to the cap at once.
            if (cam.IsShaking && cam.DistanceToTarget > 5.5f)
            {
                streamQuality = Mathf.Min(maxQualityIfTwoBadStuff, streamQuality);
            }
            else if ((cam.IsShaking && cam.DistanceToTarget <= 5.5f) || (!cam.IsShaking && cam.DistanceToTarget > 5.5f))
            {
                streamQuality = Mathf.Min(maxQualityIfOneBadStuff, streamQuality);
            }
        }
        else
        {
            streamQuality -= decreaseSpeed * Time.deltaTime;
        }

        streamQuality = Mathf.Clamp01(streamQuality);
    }
}
