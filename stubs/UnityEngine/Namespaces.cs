// Stand-in for Unity engine namespaces that the sources import but take nothing from (UnityEngine.Events, .Rendering, .UI, .SceneManagement, .SocialPlatforms): one small type each.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }
}

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
    }
}
