using System.Collections.Generic;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// What MapBuilder asks of a map script: build the tiles, hand them over, and say where
	/// players start and which tiles the AI must avoid or prefer.
	/// </summary>
	public interface IMapScriptInterface
	{
		int						MapWidth			{ get; }
		int						MapHeight			{ get; }
		int						MinCitySiteDistance	{ get; }
		bool					MapEdgesSafe		{ get; }

		void					AssignMapData(MapData mapData);
		bool					Build();
		IEnumerable<TileData>	GetTileData();
		int						GetPlayerStart(PlayerType ePlayer);
		void					GetInvalidTilesForAI(PlayerType ePlayer, List<int> aiTiles);
		void					GetPriorityTilesForAI(PlayerType ePlayer, List<int> aiTiles);
	}
}
