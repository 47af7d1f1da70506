namespace WelmeZa.GameCore
{
	/// <summary>
	/// Shared constants of the game core, brought in by `using static GlobalDefines`.
	/// </summary>
	public static class GlobalDefines
	{
	}
}
