/*
 * Moves Score toward 1 while the red counter's streamQuality is higher and toward 0 while the blue
 * one's is, at viewerChangeSpeed per second; equal qualities leave it unchanged.
 */
using UnityEngine;

public class PointComparer : MonoBehaviour
{
    public PointCounter redPointCounter;
    public PointCounter bluePointCounter;

    public float Score;

    public float viewerChangeSpeed = 1;

    private void FixedUpdate()
    {
        if (redPointCounter.streamQuality > bluePointCounter.streamQuality)
        {
            Score += viewerChangeSpeed * Time.deltaTime;
        }
        else if (redPointCounter.streamQuality < bluePointCounter.streamQuality)
        {
            Score -= viewerChangeSpeed * Time.deltaTime;
        }

        Score = Mathf.Clamp01(Score);
    }
}
