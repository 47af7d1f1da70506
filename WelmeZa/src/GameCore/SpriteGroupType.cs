/*
 * Names just NONE, set to -1; further values must be cast from int.
 */
namespace WelmeZa.GameCore
{
	public enum SpriteGroupType
	{
		NONE = -1
	};
}
