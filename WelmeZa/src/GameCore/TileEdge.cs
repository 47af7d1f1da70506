using System;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// One edge of a map script tile, with the rotation a river would flow along it. Two edges
	/// are equal when tile, direction and rotation all match, so they can key riverConnections.
	/// </summary>
	public class TileEdge : IEquatable<TileEdge>
	{
		public TileEdge(TileData pTile, DirectionType eEdge, RotationType eRotation)
		{
			tile = pTile;
			edge = eEdge;
			rot = eRotation;
		}

		public readonly TileData		tile;
		public readonly DirectionType	edge;
		public readonly RotationType	rot;

		public bool Equals(TileEdge other)
		{
			return other is not null && tile == other.tile && edge == other.edge && rot == other.rot;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TileEdge);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(tile?.ID ?? -1, edge, rot);
		}

		public override string ToString()
		{
			return (tile?.ID ?? -1) + ":" + edge + ":" + rot;
		}
	}
}
