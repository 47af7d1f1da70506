using System.Xml;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// The plain per-tile values that a map script fills and a map file stores. MapBuilder hands
	/// each one to the game tile of the same ID through Tile.loadTileData.
	/// </summary>
	public class TileData
	{
		/// <summary>
		/// The terrain formation (mountain range, volcano...) a tile belongs to. A locked ID is
		/// kept against later formations unless they force it.
		/// </summary>
		public struct TerrainFormationID
		{
			public int				miID;
			public bool				mbLocked;

			public void Set(int iID, bool bForce = false, bool bLock = false)
			{
				if (mbLocked && !bForce)
				{
					return;
				}

				miID = iID;
				mbLocked = mbLocked || bLock;
			}
		}

		public TileData(int iID)
		{
			ID = iID;
			miTerrainFormationID.miID = -1;
		}

		public int						ID;
		public int						miLatitude			= 0;
		public int						miElevation			= 0;
		public bool						mbBoundary			= false;
		public bool						mbRoad				= false;
		public TerrainFormationID		miTerrainFormationID;
		public TerrainType				meTerrain			= TerrainType.NONE;
		public TerrainStampType			meTerrainStamp		= TerrainStampType.NONE;
		public int						miTerrainStampTileID = -1;
		public HeightType				meHeight			= HeightType.NONE;
		public VegetationType			meVegetation		= VegetationType.NONE;
		public ResourceType				meResource			= ResourceType.NONE;
		public CitySiteType				meCitySite			= CitySiteType.NONE;
		public ImprovementType			meImprovement		= ImprovementType.NONE;
		public TribeType				meTribeSite			= TribeType.NONE;
		public NationType				meNationSite		= NationType.NONE;
		public RotationType				meRiverW			= RotationType.NONE;
		public RotationType				meRiverSW			= RotationType.NONE;
		public RotationType				meRiverSE			= RotationType.NONE;
		public string					mzMetadata			= "";
		public string					mzElementName		= "";
		public TextType					meElementName		= TextType.NONE;

		public virtual bool				isWater(Infos pInfos)			{ return (meTerrain != TerrainType.NONE) && pInfos.terrain(meTerrain).mbWater; }
		public virtual bool				isFreshWater(Infos pInfos)		{ return isWater(pInfos) && (meHeight != HeightType.NONE) && pInfos.height(meHeight).mbFreshWater; }
		public virtual bool				isSaltWater(Infos pInfos)		{ return isWater(pInfos) && !isFreshWater(pInfos); }
		public virtual bool				isImpassable(Infos pInfos)		{ return (meHeight != HeightType.NONE) && pInfos.height(meHeight).mbImpassable; }

		/// <summary>
		/// An edge counts as water, salt water or impassable when either tile beside it is; a
		/// missing neighbour leaves only this tile to decide.
		/// </summary>
		public virtual bool				isEdgeWater(Infos pInfos, TileData pAdjacent)		{ return isWater(pInfos) || (pAdjacent != null && pAdjacent.isWater(pInfos)); }
		public virtual bool				isEdgeSaltWater(Infos pInfos, TileData pAdjacent)	{ return isSaltWater(pInfos) || (pAdjacent != null && pAdjacent.isSaltWater(pInfos)); }
		public virtual bool				isEdgeImpassable(Infos pInfos, TileData pAdjacent)	{ return isImpassable(pInfos) || (pAdjacent != null && pAdjacent.isImpassable(pInfos)); }

		/// <summary>
		/// True when a river runs on the edge shared with pAdjacent. Only W, SW and SE are stored
		/// on a tile, so the other three are read from the neighbour's opposite edge.
		/// </summary>
		public virtual bool				isRiver(TileData pAdjacent, int iWidth, int iHeight, Infos pInfos)
		{
			if (pAdjacent == null)
			{
				return false;
			}

			for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
			{
				if (pInfos.utils().tileIDAdjacent(ID, eDirection, iWidth, iHeight) == pAdjacent.ID)
				{
					switch (eDirection)
					{
						case DirectionType.W:	return meRiverW != RotationType.NONE;
						case DirectionType.SW:	return meRiverSW != RotationType.NONE;
						case DirectionType.SE:	return meRiverSE != RotationType.NONE;
						default:				return pAdjacent.isRiver(this, iWidth, iHeight, pInfos);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Reads the attributes a map file writes for one tile; a missing attribute keeps its
		/// default, and type names are resolved through the infos.
		/// </summary>
		public virtual void				readXml(Infos pInfos, XmlNode pNode)
		{
			string zValue(string zName) => pNode.Attributes.GetNamedItem(zName)?.Value;
			int iValue(string zName, int iDefault) => int.TryParse(zValue(zName), out int iRead) ? iRead : iDefault;
			T eValue<T>(string zName, T eDefault) where T : struct => (zValue(zName) != null) ? pInfos.getType<T>(zValue(zName)) : eDefault;
			RotationType eRotation(string zName) => System.Enum.TryParse(zValue(zName), out RotationType eRead) ? eRead : RotationType.NONE;

			miLatitude = iValue("Latitude", miLatitude);
			miElevation = iValue("Elevation", miElevation);
			mbBoundary = zValue("Boundary") != null && bool.Parse(zValue("Boundary"));
			mbRoad = zValue("Road") != null && bool.Parse(zValue("Road"));
			miTerrainFormationID.miID = iValue("TerrainFormationID", -1);
			meTerrain = eValue("Terrain", meTerrain);
			meTerrainStamp = eValue("TerrainStamp", meTerrainStamp);
			miTerrainStampTileID = iValue("TerrainStampTileID", -1);
			meHeight = eValue("Height", meHeight);
			meVegetation = eValue("Vegetation", meVegetation);
			meResource = eValue("Resource", meResource);
			meImprovement = eValue("Improvement", meImprovement);
			meTribeSite = eValue("TribeSite", meTribeSite);
			meNationSite = eValue("NationSite", meNationSite);
			meElementName = eValue("ElementName", meElementName);
			meCitySite = System.Enum.TryParse(zValue("CitySite"), out CitySiteType eCitySite) ? eCitySite : CitySiteType.NONE;
			meRiverW = eRotation("RiverW");
			meRiverSW = eRotation("RiverSW");
			meRiverSE = eRotation("RiverSE");
			mzMetadata = zValue("Metadata") ?? "";
			mzElementName = zValue("ElementNameText") ?? "";
		}
	}
}
