// Stand-in for the game host's utilities (infos().utils()): level XP from the data, and hex-grid arithmetic on tile IDs (id = x + y * width, rows run south to north, even rows sit half a tile east of odd rows).
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
	public class Utils
	{
		protected Infos mInfos;

		public Utils(Infos pInfos)
		{
			mInfos = pInfos;
		}

		/// <summary>
		/// The XP a character needs to reach a level; out of reach past the last level.
		/// </summary>
		public virtual int getLevelXP(int iLevel)
		{
			int[] aiLevelXP = mInfos.Globals.LEVEL_XP;
			return (aiLevelXP != null && iLevel >= 0 && iLevel < aiLevelXP.Length) ? aiLevelXP[iLevel] : int.MaxValue;
		}

		public virtual DirectionType wrapDirection(DirectionType eDirection, int iStep)
		{
			int iNum = (int)DirectionType.NUM_TYPES;
			return (DirectionType)((((int)eDirection + iStep) % iNum + iNum) % iNum);
		}

		public virtual DirectionType directionOpposite(DirectionType eDirection)
		{
			return wrapDirection(eDirection, (int)DirectionType.NUM_TYPES / 2);
		}

		public virtual RotationType reverseRotation(RotationType eRotation)
		{
			switch (eRotation)
			{
				case RotationType.CLOCKWISE: return RotationType.COUNTER_CLOCKWISE;
				case RotationType.COUNTER_CLOCKWISE: return RotationType.CLOCKWISE;
				default: return eRotation;
			}
		}

		/// <summary>
		/// Column step for one move in a direction from a tile in row iY.
		/// </summary>
		public virtual int directionOffsetX(DirectionType eDirection, int iY)
		{
			bool bEven = ((iY & 1) == 0);
			switch (eDirection)
			{
				case DirectionType.E: return 1;
				case DirectionType.W: return -1;
				case DirectionType.NE:
				case DirectionType.SE: return (bEven) ? 1 : 0;
				case DirectionType.NW:
				case DirectionType.SW: return (bEven) ? 0 : -1;
				default: return 0;
			}
		}

		public virtual int directionOffsetY(DirectionType eDirection)
		{
			switch (eDirection)
			{
				case DirectionType.NW:
				case DirectionType.NE: return 1;
				case DirectionType.SE:
				case DirectionType.SW: return -1;
				default: return 0;
			}
		}

		protected static int axialQ(int iX, int iY)
		{
			// even rows are shifted half a tile east
			return iX - ((iY + (iY & 1)) / 2);
		}

		public virtual int distance(int iX1, int iY1, int iX2, int iY2)
		{
			int iDQ = axialQ(iX2, iY2) - axialQ(iX1, iY1);
			int iDR = iY2 - iY1;
			return (Math.Abs(iDQ) + Math.Abs(iDR) + Math.Abs(iDQ + iDR)) / 2;
		}

		protected static int tileID(int iX, int iY, int iWidth, int iHeight)
		{
			if (iX < 0 || iY < 0 || iX >= iWidth || iY >= iHeight)
			{
				return -1;
			}
			return iX + (iY * iWidth);
		}

		/// <summary>
		/// -1 when the step leaves the map.
		/// </summary>
		public virtual int tileIDAdjacent(int iTileID, DirectionType eDirection, int iWidth, int iHeight)
		{
			int iX = iTileID % iWidth;
			int iY = iTileID / iWidth;
			return tileID(iX + directionOffsetX(eDirection, iY), iY + directionOffsetY(eDirection), iWidth, iHeight);
		}

		/// <summary>
		/// Percent modifier: 100 with +50 gives 150. A remainder rounds away from zero when bRoundUp, else is dropped.
		/// </summary>
		public virtual int modify(int iValue, int iModifier, bool bRoundUp = true)
		{
			long lValue = (long)iValue * (100 + iModifier);
			long lResult = lValue / 100;
			if (bRoundUp && (lValue % 100) != 0)
			{
				lResult += (lValue > 0) ? 1 : -1;
			}
			return (int)lResult;
		}

		/// <summary>
		/// For each step strictly between the two tiles, the pair of tiles that flank the straight line there (the same tile twice when the line runs through its center). Off-map tiles are -1.
		/// </summary>
		public virtual void getIntermediateTiles(int iFromTileID, int iToTileID, int iWidth, int iHeight, List<PairStruct<int, int>> aptFlanking)
		{
			int iX1 = iFromTileID % iWidth;
			int iY1 = iFromTileID / iWidth;
			int iX2 = iToTileID % iWidth;
			int iY2 = iToTileID / iWidth;
			int iDistance = distance(iX1, iY1, iX2, iY2);
			double fQ1 = axialQ(iX1, iY1);
			double fQ2 = axialQ(iX2, iY2);
			const double EPSILON = 1e-6;

			for (int i = 1; i < iDistance; i++)
			{
				double fT = (double)i / iDistance;
				double fQ = fQ1 + ((fQ2 - fQ1) * fT);
				double fR = iY1 + ((iY2 - iY1) * fT);
				aptFlanking.Add(new PairStruct<int, int>(roundToTileID(fQ + EPSILON, fR + EPSILON, iWidth, iHeight), roundToTileID(fQ - EPSILON, fR - EPSILON, iWidth, iHeight)));
			}
		}

		protected static int roundToTileID(double fQ, double fR, int iWidth, int iHeight)
		{
			double fS = -fQ - fR;
			double fRQ = Math.Round(fQ);
			double fRR = Math.Round(fR);
			double fRS = Math.Round(fS);
			double fDQ = Math.Abs(fRQ - fQ);
			double fDR = Math.Abs(fRR - fR);
			double fDS = Math.Abs(fRS - fS);
			if (fDQ > fDR && fDQ > fDS)
			{
				fRQ = -fRR - fRS;
			}
			else if (fDR > fDS)
			{
				fRR = -fRQ - fRS;
			}
			int iY = (int)fRR;
			int iX = (int)fRQ + ((iY + (iY & 1)) / 2);
			return tileID(iX, iY, iWidth, iHeight);
		}

		/// <summary>
		/// The tile reflected across the column iMirrorX, -1 when it falls off the map.
		/// </summary>
		public virtual int mirrorTileIDGrid(int iX, int iY, int iMirrorX, int iWidth, int iHeight)
		{
			int iMirroredX = (2 * iMirrorX) - iX - (((iY & 1) == 0) ? 1 : 0);
			return tileID(iMirroredX, iY, iWidth, iHeight);
		}

		public virtual int distanceFromEdge(int iTileID, int iWidth, int iHeight)
		{
			int iX = iTileID % iWidth;
			int iY = iTileID / iWidth;
			return Math.Min(Math.Min(iX, iWidth - 1 - iX), Math.Min(iY, iHeight - 1 - iY));
		}

		/// <summary>
		/// Adds every tile on the map within iRange of the tile, itself included.
		/// </summary>
		public virtual void getTilesInRange(int iTileID, int iRange, int iWidth, int iHeight, List<int> aiTiles)
		{
			int iX = iTileID % iWidth;
			int iY = iTileID / iWidth;
			for (int iLoopY = Math.Max(0, iY - iRange); iLoopY <= Math.Min(iHeight - 1, iY + iRange); iLoopY++)
			{
				for (int iLoopX = Math.Max(0, iX - iRange); iLoopX <= Math.Min(iWidth - 1, iX + iRange); iLoopX++)
				{
					if (distance(iX, iY, iLoopX, iLoopY) <= iRange)
					{
						aiTiles.Add(tileID(iLoopX, iLoopY, iWidth, iHeight));
					}
				}
			}
		}

		/// <summary>
		/// The tiles on the map at exactly iRadius from the tile.
		/// </summary>
		public virtual List<int> calculateTileRingIds(int iTileID, int iRadius, int iWidth, int iHeight)
		{
			List<int> aiRing = new List<int>();
			if (iRadius <= 0)
			{
				aiRing.Add(iTileID);
				return aiRing;
			}

			int iX = iTileID % iWidth;
			int iY = iTileID / iWidth;
			// walk to the south-west corner, then around the ring
			for (int i = 0; i < iRadius; i++)
			{
				iX += directionOffsetX(DirectionType.SW, iY);
				iY += directionOffsetY(DirectionType.SW);
			}
			for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
			{
				for (int j = 0; j < iRadius; j++)
				{
					int iID = tileID(iX, iY, iWidth, iHeight);
					if (iID != -1)
					{
						aiRing.Add(iID);
					}
					iX += directionOffsetX(eDirection, iY);
					iY += directionOffsetY(eDirection);
				}
			}
			return aiRing;
		}
	}
}
