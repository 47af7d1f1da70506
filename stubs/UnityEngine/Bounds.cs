// Stand-in for the Unity engine's Bounds: an axis-aligned box (center and extents) with its real math.
namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        /// <summary>
        /// Half of size.
        /// </summary>
        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }

        public Vector3 size { get { return m_Extents * 2.0f; } set { m_Extents = value * 0.5f; } }

        public Vector3 min { get { return m_Center - m_Extents; } }

        public Vector3 max { get { return m_Center + m_Extents; } }

        /// <summary>
        /// Grows the box to the smallest one that holds both it and the other box.
        /// </summary>
        public void Encapsulate(Bounds bounds)
        {
            Vector3 a = min;
            Vector3 b = max;
            Vector3 c = bounds.min;
            Vector3 d = bounds.max;
            Vector3 newMin = new Vector3(Mathf.Min(a.x, c.x), Mathf.Min(a.y, c.y), Mathf.Min(a.z, c.z));
            Vector3 newMax = new Vector3(Mathf.Max(b.x, d.x), Mathf.Max(b.y, d.y), Mathf.Max(b.z, d.z));
            m_Center = (newMin + newMax) * 0.5f;
            m_Extents = (newMax - newMin) * 0.5f;
        }
    }
}
