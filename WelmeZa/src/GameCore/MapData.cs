using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace WelmeZa.GameCore
{
	public class MapData
	{
		/// <summary>
		/// The map height is not stored; it comes from the tile count divided by the width, so
		/// width must be nonzero before getMapHeight is called.
		/// </summary>
		public MapData(Infos infos, int width = 0, int height = 0, bool mapEdgesSafe = true)
		{
			mInfos = infos;
			miWidth = width;
			mbMapEdgesSafe = mapEdgesSafe;
			mlTileData = new List<TileData>();

			int numTiles = width * height;

			for (int i = 0; i < numTiles; ++i)
			{
				mlTileData.Add(new TileData(i));
			}
		}

		public Infos					infos()						{ return mInfos; }

		public string					getModPlatform()			{ return modPlatform; }
		public int						getModioID()				{ return modioID; }
		public int						getModioFileID()			{ return modioFileID; }
		public string					getModBuild()				{ return modBuild; }
		public int						getMapWidth()				{ return miWidth; }
		/// <summary>
		/// Zero width throws DivideByZeroException, which includes data read from XML with
		/// MapWidth="0".
		/// </summary>
		public int						getMapHeight()				{ return (NumTiles / getMapWidth()); }
		public bool						areMapEdgesSafe()			{ return mbMapEdgesSafe; }
		public string					getDescription()			{ return description; }

		public int						NumTiles					{ get { return (mlTileData.Count); } }

		public List<TileData>			getTilesData()				{ return mlTileData; }
		public TileData					getTileData(int tileIndex)
		{
			if (((tileIndex >= mlTileData.Count) || (tileIndex < 0)))
				return null;

			return mlTileData[tileIndex];
		}

		/// <summary>
		/// Returns null when the step goes past a map edge, which tileIDAdjacent reports as -1.
		/// </summary>
		protected TileData				getAdjacentTileData(int tileIndex, DirectionType dir)
		{
			int nextTileIndex = infos().utils().tileIDAdjacent(tileIndex, dir, getMapWidth(), getMapHeight());
			if (nextTileIndex == -1)
				return null;

			return (mlTileData[nextTileIndex]);
		}

		/// <summary>
		/// Overwrites the target tile in place. With mirror set, SE and SW rivers swap with
		/// reversed rotation, and a west river is written to the east neighbor, since a mirrored
		/// west edge becomes that neighbor's west edge.
		/// </summary>
		public bool						copyTileData(int tileIndex, TileData tileData, bool mirror)
		{
			if ((tileIndex >= mlTileData.Count) || (tileIndex < 0))
				return false;

			TileData current = mlTileData[tileIndex];
			current.miLatitude = tileData.miLatitude;
			current.miElevation = tileData.miElevation;
			current.mbBoundary = tileData.mbBoundary;
			current.miTerrainFormationID = tileData.miTerrainFormationID;
			current.mbRoad = tileData.mbRoad;

			current.meTerrain = tileData.meTerrain;
			current.meTerrainStamp = tileData.meTerrainStamp;
			current.miTerrainStampTileID = tileData.miTerrainStampTileID;
			current.miTerrainFormationID = tileData.miTerrainFormationID;
			current.meHeight = tileData.meHeight;
			current.meVegetation = tileData.meVegetation;
			current.meResource = tileData.meResource;
			current.meCitySite = tileData.meCitySite;
			current.meImprovement = tileData.meImprovement;

			current.meTribeSite = tileData.meTribeSite;

			//used in city spawn finder to only start in say savannah
			current.meNationSite = tileData.meNationSite;
			current.mzMetadata = tileData.mzMetadata;
			current.mzElementName = tileData.mzElementName;
			current.meElementName = tileData.meElementName;

			// Rivers
			if (tileData.meRiverSE != RotationType.NONE)
			{
				if (mirror)
					current.meRiverSW = infos().utils().reverseRotation(tileData.meRiverSE);
				else
					current.meRiverSE = tileData.meRiverSE;
			}

			if (tileData.meRiverSW != RotationType.NONE)
			{
				if (mirror)
					current.meRiverSE = infos().utils().reverseRotation(tileData.meRiverSW);
				else
					current.meRiverSW = tileData.meRiverSW;
			}

			if (tileData.meRiverW != RotationType.NONE)
			{
				if (mirror)
				{
					TileData adjTile = getAdjacentTileData(tileIndex, DirectionType.E);
					if (adjTile != null)
					{
						adjTile.meRiverW = tileData.meRiverW;
					}
				}
				else
				{
					current.meRiverW = tileData.meRiverW;
				}
			}

			return true;
		}

		public virtual int				countPlayerStarts()
		{
			int count = 0;
			foreach (TileData pTile in mlTileData)
			{
				if (pTile.meCitySite == CitySiteType.ACTIVE_START)
				{
					count++;
				}
			}

			return count;
		}

		// Compose a list of nations that are claimed as used within ruins, roads and city sites.
		// Used to initialize setup page to set
		//   1) Human player nations (primary start tiles use these)
		//   2) AI opponents (best guess at final map, knowing some maps don't contain enough random civs to use all sites)
		// If we don't add these, some or all of the ruins, roads and citysites will be clobbered with the city maker.
		//
		//   - some, if all the human players claim a site in place of an AI controlled player
		//      OR
		//   - all, if we cant add all the nations requested because we are using too many random nations to start with.
		public virtual void				getClaimedStarts(List<int> nations)
		{
			foreach (TileData pTileData in mlTileData)
			{
				if (pTileData.meCitySite == CitySiteType.ACTIVE_START && (pTileData.meNationSite != NationType.NONE))
				{
					nations.Add((int)pTileData.meNationSite);
				}
			}
		}

		public virtual bool				readXML(XmlNode pRootNode)
		{
			try
			{
				XmlNode widthNode = pRootNode.Attributes.GetNamedItem("MapWidth");
				if (widthNode == null)
					return false;

				miWidth = int.Parse(widthNode.Value);

				// Missing optional attributes fall back to default values; a bad modio id leaves 0
				// because TryParse sets the value on failure.
				mbMapEdgesSafe = bool.Parse(pRootNode.Attributes.GetNamedItem("MapEdgesSafe")?.Value ?? "true");
				modPlatform = pRootNode.Attributes.GetNamedItem("modPlatform")?.Value ?? "";
				int.TryParse(pRootNode.Attributes.GetNamedItem("modioID")?.Value, out modioID);
				int.TryParse(pRootNode.Attributes.GetNamedItem("modioFileID")?.Value, out modioFileID);
				modBuild = pRootNode.Attributes.GetNamedItem("modBuild")?.Value ?? "";
				description = pRootNode.Attributes.GetNamedItem("Description")?.Value ?? "";

				mlTileData = new List<TileData>();

				// Tiles are stored in document order, not by ID, so getTileData(i) is only matched
				// to ID i when the file lists tiles in ID order from 0.
				XmlNodeList tileNodes = pRootNode.SelectNodes("Tile");
				foreach (XmlNode tileNode in tileNodes)
				{
					int tileID = int.Parse(tileNode.Attributes.GetNamedItem("ID").Value);
					TileData tileData = new TileData(tileID);
					tileData.readXml(infos(), tileNode);
					mlTileData.Add(tileData);
				}

				return true;
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return false;
			}
		}

		public static string readDescription(XmlNode pRootNode)
		{
			try
			{
				return pRootNode.Attributes.GetNamedItem("Description")?.Value ?? "";
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return "";
			}
		}

		protected readonly Infos			mInfos;
		protected	int						miWidth;
		protected	bool					mbMapEdgesSafe;
		protected	List<TileData>			mlTileData;
		protected string modPlatform;
		protected int modioID;
		protected int modioFileID;
		protected string modBuild;
		protected	string description;
	}
}
