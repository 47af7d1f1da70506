// Stand-in for the Unity engine's KeyCode and CursorMode enums.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
    }

    public enum CursorMode
    {
    }
}
