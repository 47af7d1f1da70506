namespace WelmeZa.GameCore
{
	/// <summary>
	/// LEADER is pinned to 0, so SPOUSE is 1, HEIR 2 and COUNCIL 3.
	/// </summary>
	public enum RoleType
	{
		NONE = -1,
		LEADER = 0,
		SPOUSE,
		HEIR,
		COUNCIL,
	}
}
