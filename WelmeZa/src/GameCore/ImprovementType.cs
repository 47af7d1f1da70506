namespace WelmeZa.GameCore
{
	/// <summary>
	/// Only the NONE sentinel, -1, is named in this enum. Real values are loaded from game data.
	/// </summary>
	public enum ImprovementType
	{
		NONE = -1
	}
}
