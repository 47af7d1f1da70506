using System;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// What the player AI is moving units for in the current pass. Automated marks the pass that
	/// moves automated units of a human player.
	/// </summary>
	[Flags]
	public enum MovePriority
	{
		None = 0,
		Automated = 1 << 0,
	}
}
