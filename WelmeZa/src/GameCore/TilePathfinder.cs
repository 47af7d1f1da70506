using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// Breadth-first path search over the hex grid. A step may enter any passable tile, and on a
	/// land path only land tiles; the result is the number of steps of the shortest path. One
	/// instance is reused between searches, so it keeps its work lists.
	/// </summary>
	public class TilePathfinder
	{
		public virtual bool				findPath(Tile pFromTile, Tile pToTile, bool bLandPath, out int iDistance)
		{
			iDistance = int.MaxValue;

			if (pFromTile == null || pToTile == null)
			{
				return false;
			}

			mdiSteps.Clear();
			mpQueue.Clear();

			mdiSteps[pFromTile.getID()] = 0;
			mpQueue.AddBack(pFromTile.getID());

			while (!mpQueue.IsEmpty())
			{
				int iTileID = mpQueue.RemoveFront();
				int iSteps = mdiSteps[iTileID];

				if (iTileID == pToTile.getID())
				{
					iDistance = iSteps;
					return true;
				}

				Tile pTile = pFromTile.game().tile(iTileID);
				for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
				{
					Tile pAdjacent = pTile.tileAdjacent(eDirection, false);
					if (pAdjacent != null && !mdiSteps.ContainsKey(pAdjacent.getID()) && isStepValid(pAdjacent, pToTile, bLandPath))
					{
						mdiSteps[pAdjacent.getID()] = iSteps + 1;
						mpQueue.AddBack(pAdjacent.getID());
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Forgets the last search, so no tile counts as reached.
		/// </summary>
		public virtual void				clearPath()
		{
			mdiSteps.Clear();
			mpQueue.Clear();
		}

		/// <summary>
		/// Steps to a tile the last search reached; -1 for a tile it did not reach.
		/// </summary>
		public virtual int				getNumStepsTo(Tile pTile)
		{
			return (pTile != null && mdiSteps.TryGetValue(pTile.getID(), out int iSteps)) ? iSteps : -1;
		}

		/// <summary>
		/// The destination is always enterable, so a path can end on a city or a coast.
		/// </summary>
		protected virtual bool			isStepValid(Tile pTile, Tile pToTile, bool bLandPath)
		{
			if (pTile == pToTile)
			{
				return true;
			}
			if (pTile.impassable())
			{
				return false;
			}
			if (bLandPath && pTile.isWater())
			{
				return false;
			}
			return true;
		}

		protected Dictionary<int, int>	mdiSteps	= new Dictionary<int, int>();
		protected ArrayDeque<int>		mpQueue		= new ArrayDeque<int>();
	}

	/// <summary>
	/// The path search a unit's AI moves with; it searches like TilePathfinder.
	/// </summary>
	public class PathFinder : TilePathfinder
	{
	}
}
