// Stand-in for Dynamic Bone's collider base class (an outside asset): the fields and members that its colliders use.
using UnityEngine;

public abstract class DynamicBoneColliderBase : MonoBehaviour
{
    public enum Direction
    {
        X,
        Y,
        Z
    }

    public enum Bound
    {
        Outside,
        Inside
    }

    public Direction m_Direction;
    public Vector3 m_Center;
    public Bound m_Bound;

    /// <summary>Called before the bones' particles are collided, to bring the collider up to date.</summary>
    public virtual void Prepare()
    {
    }

    /// <summary>Puts a particle on the wrong side back onto the collider; true when it moved it.</summary>
    public abstract bool Collide(ref Vector3 particlePosition, float particleRadius);
}
