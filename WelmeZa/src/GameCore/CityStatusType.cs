namespace WelmeZa.GameCore
{
	/// <summary>
	/// A city's governor status, in the order the city list's governor column sorts by.
	/// </summary>
	public enum CityStatusType
	{
		GOVERNOR,
		NO_GOVERNOR,
		GOVERNOR_DISABLED,
	}
}
