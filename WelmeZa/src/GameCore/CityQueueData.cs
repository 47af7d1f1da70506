using System.Collections.Generic;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// One entry of a city's build queue: what is built (build kind and type), its data (the tile
	/// ID for specialists, -1 otherwise), the progress in tenths and the yield cost fixed when it
	/// was pushed.
	/// </summary>
	public class CityQueueData : SimplifyIO.ListMember
	{
		public BuildType meBuild;
		public int miType;
		public int miData;
		public int miProgress;
		public bool mbHurried;
		public DictionaryList<YieldType, int> mdYieldCost = new DictionaryList<YieldType, int>();

		public CityQueueData(BuildType eBuild, int iType, int iData, int iProgress, bool bHurried = false, Dictionary<YieldType, int> dYieldCost = null)
		{
			meBuild = eBuild;
			miType = iType;
			miData = iData;
			miProgress = iProgress;
			mbHurried = bHurried;

			// The cost is copied, so the caller's (pooled) dictionary can be reused.
			if (dYieldCost != null)
			{
				foreach (KeyValuePair<YieldType, int> pair in dYieldCost)
				{
					mdYieldCost[pair.Key] = pair.Value;
				}
			}
		}

		/// <summary>
		/// Empties the entry in place, back to the values of an empty record with no build type.
		/// </summary>
		public void Clear()
		{
			meBuild = BuildType.NONE;
			miType = -1;
			miData = -1;
			miProgress = 0;
			mbHurried = false;
			mdYieldCost.Clear();
		}

		public virtual void Data(object pStream)
		{
			SimplifyIO.Data(pStream, ref meBuild);
			SimplifyIO.Data(pStream, ref miType);
			SimplifyIO.Data(pStream, ref miData);
			SimplifyIO.Data(pStream, ref miProgress);
			SimplifyIO.Data(pStream, ref mbHurried);
			SimplifyIO.Data(pStream, ref mdYieldCost);
		}
	}
}
