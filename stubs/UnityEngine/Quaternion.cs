// Stand-in for the Unity engine type Quaternion: only passed through by the sources, so it holds nothing.
namespace UnityEngine
{
    public struct Quaternion
    {
    }
}
