// Stand-in for the game host's namespaces that the UI imports (live services, UI scripts, utilities) and its tutorial manager.
namespace WelmeZa.ClientCore.Live
{
}

namespace Source.UI
{
}

namespace WelmeZa.GameCore.Utility
{
}

namespace WelmeZa.GameCore
{
	public static class TutorialManager
	{
	}
}
