/*
 * Byte-backed, with HIDDEN 0, REVEALED 1, VISIBLE 2 and NUM_TYPES 3; a byte cannot hold -1.
 */
namespace WelmeZa.GameCore
{
	public enum VisibilityType : byte
	{
		HIDDEN,
		REVEALED,
		VISIBLE,

		NUM_TYPES
	};
}
