// Stand-in for the Unity engine's Plane and GeometryUtility.TestPlanesAABB: the points p with dot(normal, p) + distance = 0.
namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        /// <summary>
        /// The plane through inPoint facing inNormal; the normal is normalized.
        /// </summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal / inNormal.magnitude;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal { get { return m_Normal; } }

        public float distance { get { return m_Distance; } }
    }

    public static class GeometryUtility
    {
        /// <summary>
        /// True unless the box lies wholly on the back side of some plane, so the box is inside or
        /// crosses the volume that the planes face into.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float radius = Mathf.Abs(n.x) * extents.x + Mathf.Abs(n.y) * extents.y + Mathf.Abs(n.z) * extents.z;
                if (Vector3.Dot(n, center) + plane.distance + radius < 0.0f)
                    return false;
            }
            return true;
        }
    }
}
