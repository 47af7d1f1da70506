// Stand-in for the game host's renderer event messages (what the core hands the renderer to animate).
namespace WelmeZa.GameCore
{
	public class UnitAction
	{
		public int miUnitID = -1;
	}

	public class ImprovementAction
	{
	}
}
