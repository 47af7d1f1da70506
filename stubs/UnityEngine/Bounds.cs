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
            Vector3 thisMin = min;
            Vector3 thisMax = max;
            Vector3 otherMin = bounds.min;
            Vector3 otherMax = bounds.max;
            Vector3 newMin = new Vector3(Mathf.Min(thisMin.x, otherMin.x), Mathf.Min(thisMin.y, otherMin.y), Mathf.Min(thisMin.z, otherMin.z));
            Vector3 newMax = new Vector3(Mathf.Max(thisMax.x, otherMax.x), Mathf.Max(thisMax.y, otherMax.y), Mathf.Max(thisMax.z, otherMax.z));
            m_Center = (newMin + newMax) * 0.5f;
            m_Extents = (newMax - newMin) * 0.5f;
        }
    }
}
