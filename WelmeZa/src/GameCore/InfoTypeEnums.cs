// Data-driven type lists of the core: as with UnitType, only NONE is named and the game data defines the rest.
namespace WelmeZa.GameCore
{
	public enum GlobalsFloatType
	{
		NONE = -1
	}

	public enum GlobalsIntType
	{
		NONE = -1
	}

	public enum GoalType
	{
		NONE = -1
	}

	public enum ImprovementClassType
	{
		NONE = -1
	}

	public enum LawType
	{
		NONE = -1
	}

	public enum MapOptionsMultiType
	{
		NONE = -1
	}

	public enum MapOptionsSingleType
	{
		NONE = -1
	}

	public enum MapSizeType
	{
		NONE = -1
	}

	public enum MissionType
	{
		NONE = -1
	}
}
