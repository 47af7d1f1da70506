namespace WelmeZa.ClientCore
{
	/// <summary>
	/// The idle-cycle buttons and the groups the selection cycles through; NONE when no group is current.
	/// </summary>
	public enum IdleTurnState
	{
		NONE = -1,

		DECISION,
		UNIT_CIVILIAN,
		UNIT_MILITARY,
		UNIT_EXPLORATION,
		CITY,

		NUM_TYPES
	}
}
