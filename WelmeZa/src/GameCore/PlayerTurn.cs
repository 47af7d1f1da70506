/*
 * Serializable value type holding game and player strings with a turn number.
 */
using System;

namespace WelmeZa.GameCore
{
	[Serializable]
	public struct PlayerTurn
	{
		public string game;
		public int turn;
		public string player;
	}
}
