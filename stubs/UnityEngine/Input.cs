// Stand-in for the Unity engine's Input and the engine-side CheckInput helpers: no input device, so nothing is ever pressed or scrolled.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
    }

    public static class CheckInput
    {
    }
}
