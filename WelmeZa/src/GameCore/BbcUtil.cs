namespace WelmeZa.GameCore
{
	/// <summary>
	/// Helpers for the markup tags of display text, imported by the UI with "using static".
	/// </summary>
	public static class BbcUtil
	{
	}
}
