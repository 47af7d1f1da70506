// Stand-in for the game application's log, used through `using static WelmeZa.AppCore.Log`.
namespace WelmeZa.AppCore
{
	public static class Log
	{
	}
}
