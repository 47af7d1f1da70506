using System;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// Which yields a sum of a city's yields leaves out. ALL_CITIES_SORT is the city list's sort:
	/// every yield but culture and discontent.
	/// </summary>
	[Flags]
	public enum YieldFlags
	{
		NONE = 0,
		NO_CULTURE = 1 << 0,
		NO_DISCONTENT = 1 << 1,

		ALL_CITIES_SORT = NO_CULTURE | NO_DISCONTENT,
	}
}
