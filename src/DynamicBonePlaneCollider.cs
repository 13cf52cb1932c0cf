/*
 * Keeps dynamic bone particles on one side of a plane taken from this transform. Prepare rebuilds
 * the plane from the chosen local axis and the world position of m_Center, and Collide then uses
 * that plane to push a particle that lies on the forbidden side back onto it.
 */
using UnityEngine;

[AddComponentMenu("Dynamic Bone/Dynamic Bone Plane Collider")]
public class DynamicBonePlaneCollider : DynamicBoneColliderBase
{
    private Plane m_Plane;

    void OnValidate()
    {
    }

    public override void Prepare()
    {
        Vector3 n = Vector3.up;
        // Vector3.up stays as the normal only when m_Direction is none of X, Y or Z.
        switch (m_Direction)
        {
            case Direction.X:
                n = transform.right;
                break;
            case Direction.Y:
                n = transform.up;
                break;
            case Direction.Z:
                n = transform.forward;
                break;
        }
        Vector3 p = transform.TransformPoint(m_Center);
        m_Plane.SetNormalAndPosition(n, p);
    }

    public override bool Collide(ref Vector3 particlePosition, float particleRadius)
    {
        // Signed distance, positive on the side the normal points to; with Outside a distance of
        // -0.2 moves the particle 0.2 along the normal, onto the plane, and returns true.
        float d = m_Plane.GetDistanceToPoint(particlePosition);
        if (m_Bound == Bound.Outside)
        {
            if (d < 0)
            {
                particlePosition -= m_Plane.normal * d;
                return true;
            }
        }
        else
        {
            if (d > 0)
            {
                particlePosition -= m_Plane.normal * d;
                return true;
            }
        }
        return false;
    }

    private void OnDrawGizmosSelected()
    {
        if (!enabled)
            return;

        // Rebuilt here so the drawn normal follows the transform even when no simulation has
        // called Prepare.
        Prepare();
        Gizmos.color = m_Bound == Bound.Outside ? Color.yellow : Color.magenta;
        Vector3 p = transform.TransformPoint(m_Center);
        Gizmos.DrawLine(p, p + m_Plane.normal);
    }
}
