namespace WelmeZa.ClientCore
{
	/// <summary>
	/// HUD icons that the sprite repository looks up by key.
	/// </summary>
	public enum HUDIconTypes
	{
		NONE = -1,

		BUILD,
		HARVEST,
		SPECIALIST,

		NUM_TYPES
	}
}
