using System.Collections.Generic;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// What a map script is told about the game it builds for: the players, the map size and
	/// the seed. Game.initFromMapScript makes it from the game parameters.
	/// </summary>
	public class MapParameters
	{
		public MapParameters(GameParameters pGameParams, Infos pInfos)
		{
			lPlayers = new List<PlayerParameters>(pGameParams.lPlayerParameters);
			eMapSize = pGameParams.eMapSize;
			ulSeed = pGameParams.ulFirstSeed;
		}

		public List<PlayerParameters>	lPlayers;
		public MapSizeType				eMapSize;
		public ulong					ulSeed;

		/// <summary>
		/// Multiplayer means at least two humans, as for the game itself.
		/// </summary>
		public virtual bool				IsMultiplayer()
		{
			int iNumHumans = 0;
			foreach (PlayerParameters pPlayer in lPlayers)
			{
				if (pPlayer.IsHuman())
				{
					iNumHumans++;
				}
			}
			return (iNumHumans > 1);
		}
	}
}
