// Stand-in for the game host's data helpers (infos().Helpers): small rules worked out from the info data.
using System.Collections.Generic;

namespace WelmeZa.GameCore
{
	public class InfoHelpers
	{
		[System.Flags]
		public enum MapShowOptions
		{
			NONE = 0,
			HIDE_HIDDEN = 1 << 0,
			HIDE_RANDOM = 1 << 1,
			HIDE_SPECIAL = 1 << 2,
		}

		protected Infos mInfos;

		public InfoHelpers(Infos pInfos)
		{
			mInfos = pInfos;
		}

		public virtual void GetAvailableMapsScripts(List<MapClassType> aeMapClasses, MapShowOptions eOptions)
		{
			for (int i = 0; i < mInfos.maMapClasses.Count; i++)
			{
				InfoMapClass pInfo = mInfos.maMapClasses[i];
				if (((eOptions & MapShowOptions.HIDE_HIDDEN) != 0) && pInfo.mbHidden)
				{
					continue;
				}
				if (((eOptions & MapShowOptions.HIDE_RANDOM) != 0) && pInfo.mbRandom)
				{
					continue;
				}
				if (((eOptions & MapShowOptions.HIDE_SPECIAL) != 0) && pInfo.mbSpecial)
				{
					continue;
				}
				aeMapClasses.Add((MapClassType)i);
			}
		}

		public virtual bool canDamage(UnitType eUnit)
		{
			return mInfos.unit(eUnit).miStrength > 0;
		}

		public virtual int getDiscontentLevelYieldModifier(int iDiscontentLevel, YieldType eYield)
		{
			return iDiscontentLevel * mInfos.yield(eYield).miDiscontentModifier;
		}

		/// <summary>
		/// The discontent that raises a city from this level to the next; 0 past the last level.
		/// </summary>
		public virtual int getDiscontentLevelThreshold(int iLevel)
		{
			int[] aiThresholds = mInfos.Globals.DISCONTENT_LEVEL_THRESHOLDS;
			return (aiThresholds != null && iLevel >= 0 && iLevel < aiThresholds.Length) ? aiThresholds[iLevel] : 0;
		}

		public virtual ColorType getFamilyColorType(FamilyType eFamily)
		{
			InfoFamily pFamily = mInfos.family(eFamily);
			PlayerColorType ePlayerColor = mInfos.teamColor(pFamily.meTeamColor).maePlayerColors[pFamily.miColorIndex];
			return mInfos.playerColor(ePlayerColor).meTextColor;
		}

		/// <summary>
		/// The last opinion (they run from worst to best) whose threshold the rate reaches.
		/// </summary>
		public virtual OpinionFamilyType getOpinionFamilyFromRate(int iRate)
		{
			OpinionFamilyType eBest = OpinionFamilyType.NONE;
			for (int i = 0; i < mInfos.maOpinionFamilies.Count; i++)
			{
				if (iRate >= mInfos.maOpinionFamilies[i].miThreshold)
				{
					eBest = (OpinionFamilyType)i;
				}
			}
			return eBest;
		}

		public virtual OpinionTribeType getOpinionTribeFromRate(int iRate)
		{
			OpinionTribeType eBest = OpinionTribeType.NONE;
			for (int i = 0; i < mInfos.maOpinionTribes.Count; i++)
			{
				if (iRate >= mInfos.maOpinionTribes[i].miThreshold)
				{
					eBest = (OpinionTribeType)i;
				}
			}
			return eBest;
		}

		public virtual bool isImprovementResourceValid(ImprovementType eImprovement, ResourceType eResource)
		{
			if (eImprovement == ImprovementType.NONE || eResource == ResourceType.NONE)
			{
				return false;
			}
			bool[] abValid = mInfos.improvement(eImprovement).mabResourceValid;
			return abValid != null && abValid[(int)eResource];
		}

		/// <summary>
		/// Turns until progress reaches the threshold (whole) at the given rate per turn (progress and rate in tenths); -1 when the rate never gets there.
		/// </summary>
		public virtual int turnsLeft(int iThreshold, int iProgress, int iRate)
		{
			int iLeft = iThreshold * 10 - iProgress;
			if (iLeft <= 0)
			{
				return 0;
			}
			if (iRate <= 0)
			{
				return -1;
			}
			return (iLeft + iRate - 1) / iRate;
		}
	}
}
