namespace Ixretec.SystemCore
{
    /// <summary>
    /// Integer 2D vector, read by ReflectionUtils.TryParseValue.
    /// </summary>
    public struct Vector2i
    {
        public int x;
        public int y;

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static readonly Vector2i zero = new Vector2i(0, 0);
    }

    /// <summary>
    /// Integer 3D vector, read by ReflectionUtils.TryParseValue.
    /// </summary>
    public struct Vector3i
    {
        public int x;
        public int y;
        public int z;

        public Vector3i(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static readonly Vector3i zero = new Vector3i(0, 0, 0);
    }
}
