using System;
using System.Collections.Generic;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// The kinds of terrain formation a map script draws as one named area.
	/// </summary>
	public enum AreaTerrainType
	{
		NONE = -1,
		MOUNTAIN_RANGE,
		VOLCANO,
	}

	/// <summary>
	/// Groups a map script matches resources against: a resource may belong to several, and NONE
	/// matches any.
	/// </summary>
	[Flags]
	public enum ResourceCategory
	{
		NONE = 0,
		FOOD = 1 << 0,
		PRODUCTION = 1 << 1,
		LUXURY = 1 << 2,
		LATE_GATHERED = 1 << 3,
	}

	/// <summary>
	/// The improvement that works a resource, as map script templates ask for it.
	/// </summary>
	public enum ResourceImprovement
	{
		NONE = -1,
		FARM,
		PASTURE,
		MINE,
		QUARRY,
		CAMP,
		NETS,
		GROVE,
	}

	public enum ResourceDensityType
	{
		POOR,
		NORMAL,
		RICH,
	}

	/// <summary>
	/// One terrain formation drawn by a map script: its kind and the main tiles that make it.
	/// </summary>
	public class TerrainArea
	{
		public TerrainArea(AreaTerrainType eType, List<int> aiTiles, DefaultMapScript pScript)
		{
			meType = eType;
			maiTiles = new List<int>(aiTiles);
		}

		public AreaTerrainType				meType;
		public List<int>					maiTiles;
	}

	/// <summary>
	/// A river edge in the flow network: its height, the edge it drains into (itself for a
	/// delta) and the cost of the route from there to the sea.
	/// </summary>
	public class RiverSegment
	{
		public float						elevation		= 0.0f;
		public TileEdge						connection		= null;
		public int							routePriority	= int.MaxValue;
	}
}
