using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace WelmeZa.GameCore
{
    public abstract partial class DefaultMapScript : IMapScriptInterface
	{
        protected virtual DirectionType FindUpstreamTileFromOverloadedRiverTile(TileData tile, bool bDownstreamTile, DirectionType dir)
        {
            for (DirectionType eLoopDirection = DirectionType.NW; eLoopDirection < DirectionType.NUM_TYPES; eLoopDirection++)
            {
                if (GetRiverRotation(tile, eLoopDirection) != RotationType.NONE)
                {
                    if (!bDownstreamTile || dir != eLoopDirection) // ignore the downstream tile from consideration.
                    {
                        return eLoopDirection;
                    }
                }
            }
            return DirectionType.NONE;
        }

        protected virtual bool IsCooperativeMultiplayerGame()
        {
            if (!mapParameters.IsMultiplayer())
            {
                return false;
            }

            TeamType eTeam = TeamType.NONE;
            foreach (PlayerParameters kPlayer in mapParameters.lPlayers)
            {
                if (kPlayer.IsHuman())
                {
                    if (eTeam == TeamType.NONE)
                    {
                        eTeam = kPlayer.Team;
                    }
                    else if (eTeam != kPlayer.Team)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected virtual bool IsHeath(TileData tile)
        {
            if (IsScrub(tile))
            {
                return true;
            }
            else if (IsForest(tile))
            {
                for (DirectionType eLoopDirection = DirectionType.NW; eLoopDirection < DirectionType.NUM_TYPES; eLoopDirection++)
                {
                    TileData pAdjacentTile = TileAdjacent(tile, eLoopDirection);
                    if (IsScrub(pAdjacentTile))
                    {
                        return true;
                    }
                    else if (IsForest(pAdjacentTile) && tile.isRiver(pAdjacentTile, MapWidth, MapHeight, infos))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected virtual bool IsPlain(TileData tile)
        {
            if (IsWater(tile))
            {
                return false;
            }

            if (HasVegetation(tile))
            {
                return false;
            }

            if (!IsFlat(tile))
            {
                return false;
            }

            if (tile.meTerrain != LUSH_TERRAIN && tile.meTerrain != TEMPERATE_TERRAIN)
            {
                return false;
            }

            return true;
        }

        protected virtual LineSegmentDestinationTile DrawDesertDefiningRidgeline(int iSourceX, int iSourceY, int iCoreAngle, int iAngleRange, int iRangeLength, int iGapMin, int iGapMax, int iExtraWidePercent, int iFourWidePercent)
        {
            using (var unused1 = new UnityProfileScope("DefaultMapScript.DrawDesertDefiningRidgeline"))
            {
                LineSegmentDestinationTile line_segment_destination = null;

                // relies on the (iExtraWidePercent + iFourWidePercent) <= 100 requirement.
                int difference = Math.Max(1, iGapMax - iGapMin);

                mountainVariationGen = new NoiseGenerator(iMountainVariationWidth, 1, random.NextSeed());
                mountainVariationGen.AddNoise(6.0f, 1.0f, 0.5f);
                iMountainVariationSampleCounter = 1;

                List<int> mainLineTilesInThisMountainRange = new List<int>();

                int x = iSourceX;
                int y = iSourceY;
                TileData tile = GetTile(x, y);

                if (tile.meTerrain != WATER_TERRAIN)
                {
                    tile.meHeight = infos.Globals.MOUNTAIN_HEIGHT;
                    tile.miTerrainFormationID.Set(iNextTerrainFormationID);
                }
                // Reset this.
                iMountainChainTileCounter = 0;

                int iNumLines = 99;

                int iFaceAngle = iCoreAngle;
                int iFaceAngle2 = iFaceAngle;
                int iMinLimit = iFaceAngle - iAngleRange;
                int iMaxLimit = iFaceAngle + iAngleRange;

                // This is based on the side lengths of the plateaus and hills inside the original mount row lengths.
                int iMinSplMountainFlip = iMinPlateauLengthForObedientMountainChains * 3 / 2;
                int iMaxSplMountainFlip = iMaxPlateauLengthForObedientMountainChains * 3 / 2;
                int iMaxHillMountainFlip = iMaxHillLengthForObedientMountainChains;
                int iNoMinSPLflip = iMinSplMountainFlip == 0 ? 1 : 0;

                int maxNoiseLength = (MapWidth > MapHeight) ? MapWidth * 3 / 2 : MapHeight * 3 / 2;
                mountain_side_strip_plateau_variance = new NoiseGenerator(maxNoiseLength, 2, random.NextSeed());
                mountain_side_strip_plateau_variance.AddNoise(fPlateauVarianceWavelength, 1.0f, 0.5f);
                mountain_side_strip_plateau_variance.Normalize();

                mountain_side_strip_hill_variance = new NoiseGenerator(maxNoiseLength, 2, random.NextSeed());
                mountain_side_strip_hill_variance.AddNoise(fHillVarianceWavelength, 1.0f, 0.5f);
                mountain_side_strip_hill_variance.Normalize();

                // Can be split into four wide, extra wide, and normal width. (In the future, there may be more values.)
                for (int i = 0; i < iNumLines; i++)
                {

                    int iLineLength = 3 + random.Next(MapHeight / 8);

                    int iBendIntensity = random.Next(2) == 0 ? 1 : -1;
                    int iBendAmount = iBendIntensity * random.Next(iAngleRange);
                    iFaceAngle2 += iBendAmount;

                    if (iFaceAngle2 > iMaxLimit || iFaceAngle2 < iMinLimit)
                    {
                        iFaceAngle2 = iFaceAngle;
                    }

                    int iGapAmount = iGapMin + random.Next(difference);

                    // Generates noise for mapping the first row in a unique mapping.
                    int iPercentile_split_four = 100 - iFourWidePercent * (100 - iGapAmount) / 100;
                    int iPercentile_split_extra = iPercentile_split_four - iExtraWidePercent * (100 - iGapAmount) / 100;

                    // This only gets accessed by the DrawLineSegment function, and then cleared out on the next call to AddMountains.
                    this.mountain_normal_width = this.mountainVariationGen.GetPercentileRange(iGapAmount, iPercentile_split_extra);
                    this.mountain_extra_width = this.mountainVariationGen.GetPercentileRange(iPercentile_split_extra, iPercentile_split_four);
                    this.mountain_width_four = this.mountainVariationGen.GetPercentileRange(iPercentile_split_four, 100);

                    line_segment_destination = DrawDesertDefiningLineSegment(x, y, iFaceAngle2, iRangeLength, iLineLength, iGapAmount, iMinSplMountainFlip, iMaxSplMountainFlip, iNoMinSPLflip, iMaxHillMountainFlip, mainLineTilesInThisMountainRange);

                    if (line_segment_destination.bExceededMaximumChainLength)
                    {
                        break;
                    }
                    x = line_segment_destination.dest_x;
                    y = line_segment_destination.dest_y;
                    if (line_segment_destination.bSegmentWentOffMapEdge)
                    {
                        break;
                    }
                }
                // Update this, since the mountain range tile ID has been filled in.  Has to be re-stored.
                iNextTerrainFormationID++;
                this.terrainAreas.Add(new TerrainArea(AreaTerrainType.MOUNTAIN_RANGE, mainLineTilesInThisMountainRange, this));
                SideStripCleanup();
                return line_segment_destination;
            }
        }

        protected virtual LineSegmentDestinationTile DrawDesertDefiningLineSegment(int iOriginX, int iOriginY, int iAngleInDegrees, int iRangeLength, int iLength, int iGapPercentChance, int iMinPlateauLength, int iMaxPlateauLength, int iMinHillLength, int iMaxHillLength, List<int> mainLineTilesInThisMountainRange)
        {
            using (var unused1 = new UnityProfileScope("DefaultMapScript.DrawDesertDefiningLineSegment"))
            {
                LineSegmentDestinationTile lineSegmentDestination = new LineSegmentDestinationTile();

                lineSegmentDestination.bSegmentWentOffMapEdge = false;

                TileData tile = null;
                HeightType eHeight = HeightType.NONE;
                double realX = iOriginX, realY = iOriginY;

                iAngleInDegrees %= 360;
                int numLowPercentilePicksOnMountainRow = 0;

                if (iAngleInDegrees % 180 >= 60 && iAngleInDegrees % 180 <= 120) // We have a steep angle of ascent relative to the x axis
                {
                    double radians = Math.PI / 180.0 * iAngleInDegrees;

                    double cos = Math.Cos(radians);

                    int iDirInt = (iAngleInDegrees < 180) ? 1 : -1; // if the angle is 'downward', we use 1 as our way of expressing this.  Upwards, -1.

                    double xFactor = cos;

                    for (int iLoop_y = iOriginY + iDirInt; iLoop_y != iOriginY + (iDirInt * (iLength + 1)); iLoop_y += iDirInt)
                    {
                        numLowPercentilePicksOnMountainRow = 0;

                        foreach (var val in mountain_normal_width)
                        {
                            if (val.x == iMountainVariationSampleCounter) numLowPercentilePicksOnMountainRow = 2;
                        }

                        foreach (var val in mountain_extra_width)
                        {
                            if (val.x == iMountainVariationSampleCounter) numLowPercentilePicksOnMountainRow = 3;
                        }

                        foreach (var val in mountain_width_four)
                        {
                            if (val.x == iMountainVariationSampleCounter) numLowPercentilePicksOnMountainRow = 4;
                        }

                        realX += xFactor;

                        double dest_x = YIsEven(iLoop_y) ? realX : realX + 0.5;

                        int dest = (int)Math.Round(dest_x);

                        if (dest >= 0 && dest < MapWidth && iLoop_y >= 0 && iLoop_y < MapHeight)
                        {
                            if (DebugLogVerbose)
                                Debug.Log("Desert-defining Ridgeline, Steep angle tile at: " + dest + ", " + iLoop_y + " -- REAL X value: " + realX.ToString(CultureInfo.InvariantCulture));

                            tile = GetTile(dest, iLoop_y);
                            iMountainChainTileCounter++;

                            if (iMountainChainTileCounter > iRangeLength)
                            {
                                lineSegmentDestination.bExceededMaximumChainLength = true;
                                break;
                            }

                            // Based on the mountain variation noise array, determine height.

                            if (numLowPercentilePicksOnMountainRow == 0)
                            {
                                eHeight = infos.Globals.HILL_HEIGHT;
                            }
                            else
                            {
                                eHeight = infos.Globals.MOUNTAIN_HEIGHT;
                            }

                            if (tile.meTerrain != WATER_TERRAIN)
                            {
                                lineSegmentDestination.dest_x = dest;
                                lineSegmentDestination.dest_y = iLoop_y;
                                tile.meHeight = eHeight;
                                tile.miTerrainFormationID.Set(iNextTerrainFormationID);
                                if (eHeight == infos.Globals.MOUNTAIN_HEIGHT)
                                    mainLineTilesInThisMountainRange.Add(tile.ID);
                            }

                            int iGapAmount = 0;
                            int iPlateauLengthToUse = iMinPlateauLength > 0 ? iMinPlateauLength : 0;
                            if (iMaxPlateauLength - iMinPlateauLength > 0)
                            {
                                float val = mountain_side_strip_plateau_variance.GetValue(iMountainChainTileCounter, 1);
                                iPlateauLengthToUse += 1 + (int)((double)val * (double)(iMaxPlateauLength - iMinPlateauLength));
                            }

                            int iHillLengthToUse = iMinHillLength > 0 ? iMinHillLength : 0;
                            if (iMaxHillLength - iMinHillLength > 0)
                            {
                                float val = mountain_side_strip_hill_variance.GetValue(iMountainChainTileCounter, 1);
                                iHillLengthToUse += 1 + (int)((double)val * (double)(iMaxHillLength - iMinHillLength));
                            }

                            PopulateMountainRow(tile, iAngleInDegrees, 0, numLowPercentilePicksOnMountainRow, iGapAmount, iPlateauLengthToUse, iHillLengthToUse);
                            if (DebugLogVerbose)
                                Debug.Log("** Processing mountain row starting at X: " + TileX(tile) + ", Y: " + TileY(tile) + ", perpendicular to a steep angle.");
                        }
                        else
                        {
                            lineSegmentDestination.bSegmentWentOffMapEdge = true;
                            break;
                        }

                        iMountainVariationSampleCounter++;
                    }
                }
                else
                { // We have a shallow angle of ascent.
                    double radians = Math.PI / 180.0 * iAngleInDegrees; // Converting angle to radians.

                    double sin = Math.Sin(radians);
                    double cos = Math.Cos(radians);

                    double directionMod = (iAngleInDegrees >= 90 && iAngleInDegrees <= 270) ? -1 : 1;

                    double xFactor = cos;
                    double yFactor = sin;

                    tile = null;

                    // Initialized in the for loop.
                    double dest_x;
                    int dest, iLoop_y;
                    for (int loopStep = 0; loopStep < iLength; loopStep++)
                    {
                        numLowPercentilePicksOnMountainRow = 0;

                        foreach (var val in mountain_normal_width)
                        {
                            if (val.x == iMountainVariationSampleCounter) numLowPercentilePicksOnMountainRow = 2;
                        }

                        foreach (var val in mountain_extra_width)
                        {
                            if (val.x == iMountainVariationSampleCounter) numLowPercentilePicksOnMountainRow = 3;
                        }

                        foreach (var val in mountain_width_four)
                        {
                            if (val.x == iMountainVariationSampleCounter) numLowPercentilePicksOnMountainRow = 4;
                        }

                        TileData previousTile = null;
                        realX += xFactor;
                        realY += yFactor;

                        iLoop_y = (int)Math.Round(realY);
                        dest_x = YIsEven(iLoop_y) ? realX : realX + 0.5;
                        dest = (int)Math.Round(dest_x);

                        if (dest >= 0 && dest < MapWidth && iLoop_y >= 0 && iLoop_y < MapHeight)
                        {
                            if (DebugLogVerbose)
                                Debug.Log("Desert-defining Ridgeline, Shallow angle tile at: " + dest + ", " + iLoop_y + " -- REAL X value: " + realX.ToString(CultureInfo.InvariantCulture) + ", REAL Y: " + realY.ToString(CultureInfo.InvariantCulture));

                            previousTile = tile;
                            tile = GetTile(dest, iLoop_y);
                            if (tile == previousTile)
                            {
                                if (DebugLogVerbose)
                                {
                                    Debug.Log("*** Repeat use of tile! ***");
                                }
                                dest += (int)directionMod;
                                if (dest < 0 || dest >= MapWidth)
                                {
                                    lineSegmentDestination.bSegmentWentOffMapEdge = true;
                                    break;
                                }
                                tile = GetTile(dest, iLoop_y);

                                if (DebugLogVerbose)
                                {
                                    Debug.Log("** New tile to use is at " + dest + ", " + iLoop_y);
                                }
                            }

                            iMountainChainTileCounter++;
                            if (iMountainChainTileCounter > iRangeLength)
                            {
                                lineSegmentDestination.bExceededMaximumChainLength = true;
                                break;
                            }

                            if (numLowPercentilePicksOnMountainRow == 0)
                            {
                                eHeight = infos.Globals.HILL_HEIGHT;
                            }
                            else
                            {
                                eHeight = infos.Globals.MOUNTAIN_HEIGHT;
                            }

                            if (tile.meTerrain != WATER_TERRAIN)
                            {
                                lineSegmentDestination.dest_x = dest;
                                lineSegmentDestination.dest_y = iLoop_y;
                                tile.meHeight = eHeight;
                                tile.miTerrainFormationID.Set(iNextTerrainFormationID);
                                if (eHeight == infos.Globals.MOUNTAIN_HEIGHT)
                                    mainLineTilesInThisMountainRange.Add(tile.ID);
                            }

                            int iGapAmount = 0;
                            int iPlateauLengthToUse = iMinPlateauLength > 0 ? iMinPlateauLength : 0;
                            if (iMaxPlateauLength - iMinPlateauLength > 0)
                            {
                                float val = mountain_side_strip_plateau_variance.GetValue(iMountainChainTileCounter, 1);
                                iPlateauLengthToUse += 1 + (int)((double)val * (double)(iMaxPlateauLength - iMinPlateauLength));
                            }

                            int iHillLengthToUse = iMinHillLength > 0 ? iMinHillLength : 0;
                            if (iMaxHillLength - iMinHillLength > 0)
                            {
                                float val = mountain_side_strip_hill_variance.GetValue(iMountainChainTileCounter, 1);
                                iHillLengthToUse += 1 + (int)((double)val * (double)(iMaxHillLength - iMinHillLength));
                            }

                            PopulateMountainRow(tile, iAngleInDegrees, 0, numLowPercentilePicksOnMountainRow, iGapAmount, iPlateauLengthToUse, iHillLengthToUse);
                            if (DebugLogVerbose)
                                Debug.Log("** Processing mountain row starting at X: " + TileX(tile) + ", Y: " + TileY(tile) + ", perpendicular to a shallow angle.");
                        }
                        else
                        {
                            lineSegmentDestination.bSegmentWentOffMapEdge = true;
                            break;
                        }

                        iMountainVariationSampleCounter++;
                    }
                }
                return lineSegmentDestination;
            }
        }

        protected virtual void ApplyDesertShadows(DirectionType downwindDir, int shadowStrength, bool ignoreMountainBlockStrength = false)
        {
            //this also passes the blocking strength
            int blockStrengthDivider = 3;
            int blockStrength = shadowStrength * 2 / 3;  // if we have enough to overcome the mountain we are blocking with our strength

            DirectionType upwindDir = infos.utils().directionOpposite(downwindDir);

            // find all the start points for rows
            HashSet<int> rowStartTiles = new HashSet<int>();
            foreach (var thisTile in Tiles)
            {
                int adjacentTile = infos.utils().tileIDAdjacent(thisTile.ID, upwindDir, MapWidth, MapHeight);
                if (adjacentTile == -1)
                {
                    rowStartTiles.Add(thisTile.ID);
                }
            }



            foreach (var startTile in rowStartTiles)
            {
                for (TileData stepTile = GetTile(startTile); stepTile != null; stepTile = TileAdjacent(stepTile, downwindDir))
                {
                    int strength = 2 * rainImpactsFromElevationData.GetOrDefault(stepTile.ID, 0) / blockStrengthDivider;

                    if (IsMountainAny(stepTile))
                    {

                        //apply shadow to downwind of mountain as well for the rain shadow effect

                        int centerStrength = ignoreMountainBlockStrength ? MaxRainShadowLength : Math.Min(MaxRainShadowLength, strength);
                        ApplyDesert(stepTile, downwindDir, centerStrength, false);

                        if (!PortSideOfTileHasMountain(stepTile, downwindDir))
                        {
                            TileData portTile = TileAdjacent(stepTile, infos.utils().wrapDirection(downwindDir, 5));
                            if (portTile != null)
                            {
                                int portStrength = 2 * rainImpactsFromElevationData.GetOrDefault(portTile.ID, 0) / blockStrengthDivider;
                                int sideEffectStrength = Math.Min(portStrength, blockStrength);
                                ApplyDesert(portTile, downwindDir, sideEffectStrength, true);
                            }
                        }


                        if (!StarboardSideOfTileHasMountain(stepTile, downwindDir))
                        {
                            TileData starboardTile = TileAdjacent(stepTile, infos.utils().wrapDirection(downwindDir, 1));
                            if (starboardTile != null)
                            {
                                int starboardStrength = 2 * rainImpactsFromElevationData.GetOrDefault(starboardTile.ID, 0) / blockStrengthDivider;
                                int sideEffectStrength = Math.Min(starboardStrength, blockStrength);
                                ApplyDesert(starboardTile, downwindDir, sideEffectStrength, true);
                            }
                        }

                    }
                }
            }

        }

        protected virtual void ApplyDesert(TileData baseTile, DirectionType shadow_direction, int shadow_length, bool side_bar)
        {
            TileData loadTile = baseTile;
            int half_point = shadow_length * 2 / 3 + 1;
            for (int i = 1; i <= shadow_length; i++)
            {
                loadTile = TileAdjacent(loadTile, shadow_direction);
                if (loadTile == null)
                {
                    return; // for when we're going off the edge of the map
                }

                ApplyDesertToTile(loadTile, !(!side_bar && i < half_point) || i <= 3);

            }
        }

        protected virtual void ApplyDesertToTile(TileData tile, bool arid)
        {
            if (tile.meHeight == infos.Globals.DEFAULT_HEIGHT || tile.meHeight == infos.Globals.HILL_HEIGHT)
            {

                if (!arid || tile.meTerrain != DESERT_TERRAIN)
                {
#if DEBUG
                    if (DebugLogVerbose && IsDesert(tile))
                        Debug.Log("Already desert at " + TileX(tile) + ", " + TileY(tile));
#endif
                    tile.meTerrain = arid ? TROPICAL_TERRAIN : DESERT_TERRAIN;
                    rainShadowTiles.Add(tile.ID);
                }
            }
        }

        protected virtual void ShrinkDesert(int numRecursions = 1)
        {
            for (int i = 0; i < numRecursions; i++)
            {
                List<TileData> downgradeList = new List<TileData>();
                foreach (var tile in Tiles)
                {
                    if (tile.meHeight == infos.Globals.DEFAULT_HEIGHT || tile.meHeight == infos.Globals.HILL_HEIGHT)
                    {
                        if (IsDesert(tile))
                        {
                            int count = CountAdjacent(tile, IsDesert);
                            if (count < 2 || (count < 3 && random.Next(5) < 3))
                            {
                                downgradeList.Add(tile);
                            }

                        }
                    }
                }

                foreach (var tile in downgradeList)
                {
#if DEBUG 
                    if (DebugLogVerbose && tile.meTerrain != TROPICAL_TERRAIN)
                        Debug.Log("Downgrading to tropical at " + TileX(tile) + ", " + TileY(tile));
#endif
                    tile.meTerrain = TROPICAL_TERRAIN;
                }
            }
        }


        protected virtual void ExpandDesert(bool expandDesert = true, bool expandArid = true, int numRecursions = 1)
        {
            for (int count = 0; count < numRecursions; count++)
            {
                List<TileData> upgradeDesertTiles = new List<TileData>();
                List<TileData> upgradeAridTiles = new List<TileData>();
                foreach (var tile in Tiles)
                {
                    if (tile.meHeight == infos.Globals.DEFAULT_HEIGHT || tile.meHeight == infos.Globals.HILL_HEIGHT)
                    {
                        for (DirectionType eLoopDirection = DirectionType.NW; eLoopDirection < DirectionType.NUM_TYPES; eLoopDirection++)
                        {
                            TileData pAdjacentTile = TileAdjacent(tile, eLoopDirection);
                            if (pAdjacentTile != null)
                            {
                                if (expandDesert && IsDesert(pAdjacentTile))
                                {
                                    upgradeDesertTiles.Add(tile);
                                    break;
                                }
                                else if (expandArid && pAdjacentTile.meTerrain == TROPICAL_TERRAIN)
                                {
                                    upgradeAridTiles.Add(tile);
                                    break;
                                }
                            }
                        }
                    }
                }

                foreach (var tile in upgradeAridTiles)
                {
                    if (tile.meTerrain == TEMPERATE_TERRAIN)
                    {
#if DEBUG 
                        if (DebugLogVerbose)
                            Debug.Log("Upgrading to tropical at " + TileX(tile) + ", " + TileY(tile));
#endif
                        tile.meTerrain = TROPICAL_TERRAIN;
                    }
                    else if (tile.meTerrain == LUSH_TERRAIN)
                    {
#if DEBUG 
                        if (DebugLogVerbose)
                            Debug.Log("Upgrading to temperate at " + TileX(tile) + ", " + TileY(tile));
#endif
                        tile.meTerrain = TEMPERATE_TERRAIN;
                    }
                }
                foreach (var tile in upgradeDesertTiles)
                {
                    if (tile.meTerrain == TROPICAL_TERRAIN)
                    {
#if DEBUG 
                        if (DebugLogVerbose)
                            Debug.Log("Upgrading to desert at " + TileX(tile) + ", " + TileY(tile));
#endif
                        tile.meTerrain = DESERT_TERRAIN;
                    }
                    else if (tile.meTerrain == TEMPERATE_TERRAIN)
                    {
#if DEBUG 
                        if (DebugLogVerbose)
                            Debug.Log("Upgrading to Tropical at " + TileX(tile) + ", " + TileY(tile));
#endif
                        tile.meTerrain = TROPICAL_TERRAIN;
                    }
                    else if (tile.meTerrain == LUSH_TERRAIN)
                    {
#if DEBUG 
                        if (DebugLogVerbose)
                            Debug.Log("Upgrading to temperate at " + TileX(tile) + ", " + TileY(tile));
#endif
                        tile.meTerrain = TEMPERATE_TERRAIN;
                    }
                }
            }
        }

        protected virtual void AddVolcanicMountains(int iCoreAngle, int iNumberVolcanicFormations)
		{
            if (iCoreAngle < 0) iCoreAngle = random.Next(360);

            // these are disallowed regions
            HashSet<int> disallowedTiles = new HashSet<int>();


            //targets get added to the disallowedTiles list, and getting removed after this just bit me and wasted a ton of time.  Be careful
            foreach (TileData thisTile in Tiles)
            {
                // Make sure this is not on the edge of the map.
                if (GetDistanceFromBoundary(thisTile) < 3)
                {
                    disallowedTiles.Add(thisTile.ID);
                }

                if (IsWater(thisTile))
                {
                    disallowedTiles.Add(thisTile.ID);
                    // make sure there's not volcanoes next to the water tiles, so the tiles of land can be taken whole and made mountains
                    // without water tiles mixed in.
                    for (DirectionType eLoopDirection = DirectionType.NW; eLoopDirection < DirectionType.NUM_TYPES; eLoopDirection++)
                    {
                        TileData pAdjacentTile = TileAdjacent(thisTile, eLoopDirection);
                        if (pAdjacentTile != null)
                        {
                            disallowedTiles.Add(pAdjacentTile.ID);
                        }
                    }
                }
                else if (IsMountainAny(thisTile))
                {
                    disallowedTiles.Add(thisTile.ID);
                    for (int i = 1; i < 3; i ++)
                    {
                        List<int> tileRing = infos.utils().calculateTileRingIds(thisTile.ID, i, MapWidth, MapHeight);
                        foreach(int ID in tileRing)
                        {
                            disallowedTiles.Add(ID);
                        }
                    }
                }
            }


            for (int count = 0; count < iNumberVolcanicFormations; count++)
            {
                List<int> legalRegions = new List<int>();

                foreach (TileData thisTile in Tiles)
                {
                    if (!disallowedTiles.Contains(thisTile.ID))
                    {
                        legalRegions.Add(thisTile.ID);
                    }
                }

                if (legalRegions.Count == 0)
                {
                    return;
                }

                TileData targetTile = GetTile(legalRegions[random.Next(legalRegions.Count)]);

                if (targetTile != null)
                {
                    mountainVariationGen = new NoiseGenerator(iMountainVariationWidth, 1, random.NextSeed());
                    mountainVariationGen.AddNoise(6.0f, 1.0f, 0.5f);

                    int rollForHill = random.Next(100);
                    int rollForLush = random.Next(100);
                    int rollForDesert = random.Next(100);

                    int firstHillLength = 2 + random.Next(3);
                    int lushHillLength = 2 +random.Next(3);
                    int desertHillLength = 2 + random.Next(4);

                    int mountainLength = 1 + firstHillLength;
                    if (rollForHill < 90)
                    {
                        mountainLength += 3;
                        if (rollForLush < 90)
                        {
                            mountainLength += 2 + lushHillLength;
                        }
                    }


                    PopulateTerrainRow(targetTile, iCoreAngle, 3, iNextTerrainFormationID, infos.Globals.HILL_HEIGHT);

                    // first uses these distributions
                    mountain_normal_width = this.mountainVariationGen.GetPercentileRange(20, 50);
                    mountain_extra_width = this.mountainVariationGen.GetPercentileRange(50, 75);
                    terrain_width_four = this.mountainVariationGen.GetPercentileRange(75, 100);
                    terrain_width_five = this.mountainVariationGen.GetPercentileRange(100, 100);

                    DrawTerrainLineSegment(TileX(targetTile), TileY(targetTile), iCoreAngle, mountainLength, 4, iNextTerrainFormationID, infos.Globals.HILL_HEIGHT);

                    // second uses these distributions

                    mountain_normal_width = this.mountainVariationGen.GetPercentileRange(30, 65);
                    mountain_extra_width = this.mountainVariationGen.GetPercentileRange(65, 100);
                    terrain_width_four = this.mountainVariationGen.GetPercentileRange(100, 100);
                    terrain_width_five = this.mountainVariationGen.GetPercentileRange(100, 100);


                    DrawTerrainLineSegment(TileX(targetTile), TileY(targetTile), (iCoreAngle + 180) % 360, mountainLength, 3, iNextTerrainFormationID, infos.Globals.HILL_HEIGHT, TerrainType.NONE, true);

                    MakeVolcano(targetTile, 7, iNextTerrainFormationID);


                    double radians = Math.PI / 180.0 * iCoreAngle;
                    double cos = Math.Cos(radians);
                    double sin = Math.Sin(radians);
                    double dest_x = TileX(targetTile) + (cos * (firstHillLength + 3));
                    double dest_y = TileY(targetTile) + (sin * (firstHillLength + 3));

                    double dest_x_adj = YIsEven((int)dest_y) ? dest_x : dest_x + 0.5;
                    int final_dest_x = (int)dest_x_adj;
                    int final_dest_y = (int)dest_y;

                    TileData relayTile = GetTile(final_dest_x, final_dest_y);

                    if (relayTile != null)
                    {
                        if (rollForHill < 15)
                        {
                            MakeVolcano(relayTile, 7, iNextTerrainFormationID);
                        }
                        else if (rollForHill < 45)
                        {
                            MakeVolcano(relayTile, 4, iNextTerrainFormationID);
                        }
                        else if (rollForHill < 65)
                        {
                            MakeVolcano(relayTile, 3, iNextTerrainFormationID);
                        }
                    }

                    dest_x = TileX(targetTile) + (cos * (firstHillLength + 5 + lushHillLength));
                    dest_y = TileY(targetTile) + (sin * (firstHillLength + 5 + lushHillLength));

                    dest_x_adj = YIsEven((int)dest_y) ? dest_x : dest_x + 0.5;
                    final_dest_x = (int)dest_x_adj;
                    final_dest_y = (int)dest_y;

                    relayTile = GetTile(final_dest_x, final_dest_y);

                    if (relayTile != null)
                    {
                        if (rollForLush < 5)
                        {
                            if (rollForHill < 15)
                                MakeVolcano(relayTile, 3, iNextTerrainFormationID);
                            else
                                MakeVolcano(relayTile, 7, iNextTerrainFormationID);
                        }
                        else if (rollForLush < 25)
                        {
                            MakeVolcano(relayTile, 4, iNextTerrainFormationID);
                        }
                        else if (rollForLush < 55)
                        {
                            MakeVolcano(relayTile, 3, iNextTerrainFormationID);
                        }
                    }

                    dest_x = TileX(targetTile) - (cos * (desertHillLength + 3));
                    dest_y = TileY(targetTile) - (sin * (desertHillLength + 3));

                    dest_x_adj = YIsEven((int)dest_y) ? dest_x : dest_x + 0.5;
                    final_dest_x = (int)dest_x_adj;
                    final_dest_y = (int)dest_y;

                    relayTile = GetTile(final_dest_x, final_dest_y);

                    if (relayTile != null)
                    {
                        if (rollForDesert < 15)
                        {
                            MakeVolcano(relayTile, 4, iNextTerrainFormationID);
                        }
                        else if (rollForDesert < 45)
                        {
                            MakeVolcano(relayTile, 3, iNextTerrainFormationID);
                        }
                    }


                    // Update this, since the volcanic area has been created.  Has to be re-stored.
                    iNextTerrainFormationID++;
                }
            }
        }

        protected virtual void SetVolcano(TileData tile)
        {
            tile.meHeight = infos.Globals.VOLCANO_HEIGHT;
            tile.miTerrainFormationID.Set(iNextTerrainFormationID, true, true) ;
            if (tile.meTerrain == WATER_TERRAIN)
            {
                tile.meTerrain = TROPICAL_TERRAIN;
            }
        }
        protected virtual void MakeVolcano(TileData tile, int iTileCount, int iTerrainFormationID)
        {
            // There's no way that this should happen anymore with the new volcano anchor function, which checks for disallowed tiles.
            // it also will assure that times that can't accommodate the arrangement of tiles we're asking for -- on/near the edge of the map,
            // not having enough adjacent tiles, etc. -- are not attempted.
            IxretecAssert.Assert(tile != null);

            if (tile == null || tile.mbBoundary)
            {
                return; // do nothing
            }

            if (iTileCount < 1 || iTileCount > 7)
            {
                IxretecAssert.Assert(false, "invalid number of volcano tiles requested");
                return;
            }

            DirectionType eLoopDirection;

            // make sure we can add the tiles we expect...
            for (eLoopDirection = 0; eLoopDirection < DirectionType.NUM_TYPES; eLoopDirection++)
            {
                if (TileAdjacent(tile, eLoopDirection) == null)
                {
                    return;
                }
            }


            SetVolcano(tile);
            List<int> volcanicTiles = new List<int>();
            volcanicTiles.Add(tile.ID);

            DirectionType randStart = (DirectionType)random.Next((int)DirectionType.NUM_TYPES);

            for (int i = 1; i < iTileCount; i++)
            {
                TileData thisTile = TileAdjacent(tile, infos.utils().wrapDirection(randStart, i));
                if (thisTile == null)
                {
                    // no longer exists.
                    continue;
                }
                SetVolcano(thisTile);
                volcanicTiles.Add(thisTile.ID);

            }
            this.terrainAreas.Add(new TerrainArea(AreaTerrainType.VOLCANO, volcanicTiles, this));
        }

        // AddMountains executes on repeat until the generated percentage of mountains on the map >= to the target percentage; or, as usually happens, it hits the iMaxMountainChains loop limit.

        protected virtual void AddMountains(int iCoreAngle, double dTargetPercentage, int iAngleRange, bool bObeyCoreAngle, int iGapMin, int iGapMax, int iExtraWidePercent, double dDisobedienceThreshold)
		{
			using (var unused1 = new UnityProfileScope("DefaultMapScript.AddMountains"))
            {
                if (dTargetPercentage <= 0)
                    return;

                LineSegmentDestinationTile line_segment_destination = null;

                int difference = Math.Max(1, iGapMax - iGapMin);

                double disobeyMountainTarget = dTargetPercentage * dDisobedienceThreshold / 100.0f;
                bool disobeyCoreAngle = false;

                for (int counter = 0; counter <= iMaxMountainChains; counter++)
                {
                    mountainVariationGen = new NoiseGenerator(iMountainVariationWidth, 1, random.NextSeed());
                    mountainVariationGen.AddNoise(6.0f, 1.0f, 0.5f);

                    iMountainVariationSampleCounter = 1;

                    List<int> mainLineTilesInThisMountainRange = new List<int>();

                    int x = random.Next(MapWidth);
                    int y = random.Next(MapHeight);
                    TileData tile = GetTile(x, y);
                    if (tile.meTerrain != WATER_TERRAIN)
                    {
                        tile.meHeight = infos.Globals.MOUNTAIN_HEIGHT;
                        tile.miTerrainFormationID.Set(iNextTerrainFormationID);
                        mainLineTilesInThisMountainRange.Add(tile.ID);
                    }

                    int iNumSegments = iMinSegments + random.Next(iRandomSegments);

                    int iFaceAngle = disobeyCoreAngle ? random.Next(360) : iCoreAngle;
                    int iFaceAngle2 = iFaceAngle;
                    int iMinLimit = iFaceAngle - iAngleRange;
                    int iMaxLimit = iFaceAngle + iAngleRange;

                    // as we get into disobediance territory, give the mountains more freedom to do their thing on map, not just on the edges
                    iMountainChainTileCounter = 0;

                    int minSplLengthToUse = disobeyCoreAngle ? iMinPlateauLengthForDisobedientMountainChains : iMinPlateauLengthForObedientMountainChains;
                    int maxSplLengthToUse = disobeyCoreAngle ? iMaxPlateauLengthForDisobedientMountainChains : iMaxPlateauLengthForObedientMountainChains;
                    int maxHillLengthToUse = disobeyCoreAngle ? iMaxHillLengthForDisobedientMountainChains : iMaxHillLengthForObedientMountainChains;
                    int iNoMinSPLflip = minSplLengthToUse == 0 ? 1 : 0;


                    int maxNoiseLength = (MapWidth > MapHeight) ? MapWidth * 3 / 2 : MapHeight * 3 / 2;
                    mountain_side_strip_plateau_variance = new NoiseGenerator(maxNoiseLength, 2, random.NextSeed());
                    mountain_side_strip_plateau_variance.AddNoise(fPlateauVarianceWavelength, 1.0f, 0.5f);
                    mountain_side_strip_plateau_variance.Normalize();

                    mountain_side_strip_hill_variance = new NoiseGenerator(maxNoiseLength, 2, random.NextSeed());
                    mountain_side_strip_hill_variance.AddNoise(fHillVarianceWavelength, 1.0f, 0.5f);
                    mountain_side_strip_hill_variance.Normalize();

                    // Can be split into extra wide and normal width.
                    for (int i = 0; i < iNumSegments; i++)
                    {

                        int iLineLength = 4 + random.Next(MapHeight / 6);

                        int iBendIntensity = random.Next(2) == 0 ? 1 : -1;
                        int iBendAmount = iBendIntensity * random.Next(iAngleRange);
                        iFaceAngle2 += iBendAmount;

                        if (iFaceAngle2 > iMaxLimit || iFaceAngle2 < iMinLimit)
                        {
                            iFaceAngle2 = iFaceAngle;
                        }
                        else
                        {
                            iFaceAngle2 %= 360; // necessary to avoid 360+xx angles.
                        }


                        int iGapAmount = iGapMin + random.Next(difference);

                        if (random.Next(100) < iGapAmount)
                        {
                            iGapAmount = 100;
                            this.mountain_normal_width = new List<NoiseGenerator.TileValue>();
                            this.mountain_extra_width = new List<NoiseGenerator.TileValue>();
                        }
                        else
                        {
                            // Generates noise for mapping the first row in a unique mapping.
                            int iPercentile_split_extra = 100 - iExtraWidePercent * (100 - iGapAmount) / 100;

                            // This only gets accessed by the DrawLineSegment function, and then cleared out on the next call to AddMountains.
                            this.mountain_normal_width = this.mountainVariationGen.GetPercentileRange(iGapAmount, iPercentile_split_extra);
                            this.mountain_extra_width = this.mountainVariationGen.GetPercentileRange(iPercentile_split_extra, 100);

                        }

                        line_segment_destination = DrawMountainLineSegment(x, y, iFaceAngle2, iLineLength, iGapAmount, iExtraWidePercent, minSplLengthToUse, maxSplLengthToUse, iNoMinSPLflip, maxHillLengthToUse, mainLineTilesInThisMountainRange);

                        x = line_segment_destination.dest_x;
                        y = line_segment_destination.dest_y;
                        if (line_segment_destination.bSegmentWentOffMapEdge || line_segment_destination.bSegmentCollidedWithExistingMountains)
                        {
                            break;
                        }
                    }
                    // Update this, since the mountain range tile ID has been filled in.  Has to be re-stored.
                    iNextTerrainFormationID++;
                    this.terrainAreas.Add(new TerrainArea(AreaTerrainType.MOUNTAIN_RANGE, mainLineTilesInThisMountainRange, this));

                    // If we need to begin placing lines disobedient to the core angle...
                    double landCount = 0, mountainCount = 0;
                    foreach (TileData it in this.Tiles)
                    {
                        if (IsMountainAny(it))
                        {
                            mountainCount += 1.0f;
                        }
                        else if (it.meTerrain != WATER_TERRAIN)
                        {
                            landCount += 1.0f;
                        }
                    }

                    if ((mountainCount / landCount) * 100.0f > disobeyMountainTarget)
                    {
                        disobeyCoreAngle = true;
                    }

                    // ...eventually we hit the target though, and the loop finishes off as bliss is found. :)

                    if ((mountainCount / landCount) * 100.0f > dTargetPercentage)
                    {
                        break;
                    }
                }
                SideStripCleanup();
            }
        }

        //
        // SETUP
        //

        /// <summary>
        /// The constructor MapBuilder looks up by reflection. The map size comes from the game's
        /// map size when it has one; terrain, resource and improvement types are looked up by
        /// name, and a name the game data lacks leaves that type NONE.
        /// </summary>
        public DefaultMapScript(ref MapParameters mapParameters, Infos infos)
        {
            this.mapParameters = mapParameters;
            this.infos = infos;
            random = new Ixretec.SystemCore.Random(mapParameters.ulSeed);
            players = mapParameters.lPlayers;

            if (mapParameters.eMapSize != MapSizeType.NONE)
            {
                MapWidth = infos.mapSize(mapParameters.eMapSize).miWidth;
                MapHeight = infos.mapSize(mapParameters.eMapSize).miHeight;
            }

            WATER_TERRAIN = infos.getType<TerrainType>("TERRAIN_WATER", false);
            LUSH_TERRAIN = infos.getType<TerrainType>("TERRAIN_LUSH", false);
            TEMPERATE_TERRAIN = infos.getType<TerrainType>("TERRAIN_TEMPERATE", false);
            TROPICAL_TERRAIN = infos.getType<TerrainType>("TERRAIN_TROPICAL", false);
            DESERT_TERRAIN = infos.getType<TerrainType>("TERRAIN_DESERT", false);
            TUNDRA_TERRAIN = infos.getType<TerrainType>("TERRAIN_TUNDRA", false);
            WET_TERRAIN = infos.getType<TerrainType>("TERRAIN_WET", false);

            FOREST_VEGETATION = infos.getType<VegetationType>("VEGETATION_FOREST", false);
            SCRUB_VEGETATION = infos.getType<VegetationType>("VEGETATION_SCRUB", false);

            IRON_RESOURCE = infos.getType<ResourceType>("RESOURCE_IRON", false);
            HORSE_RESOURCE = infos.getType<ResourceType>("RESOURCE_HORSE", false);
            STONE_RESOURCE = infos.getType<ResourceType>("RESOURCE_STONE", false);
            GOLD_RESOURCE = infos.getType<ResourceType>("RESOURCE_GOLD", false);
            SILVER_RESOURCE = infos.getType<ResourceType>("RESOURCE_SILVER", false);
            GEM_RESOURCE = infos.getType<ResourceType>("RESOURCE_GEM", false);

            resourceImprovements[ResourceImprovement.FARM] = infos.getType<ImprovementType>("IMPROVEMENT_FARM", false);
            resourceImprovements[ResourceImprovement.PASTURE] = infos.getType<ImprovementType>("IMPROVEMENT_PASTURE", false);
            resourceImprovements[ResourceImprovement.MINE] = infos.getType<ImprovementType>("IMPROVEMENT_MINE", false);
            resourceImprovements[ResourceImprovement.QUARRY] = infos.getType<ImprovementType>("IMPROVEMENT_QUARRY", false);
            resourceImprovements[ResourceImprovement.CAMP] = infos.getType<ImprovementType>("IMPROVEMENT_CAMP", false);
            resourceImprovements[ResourceImprovement.NETS] = infos.getType<ImprovementType>("IMPROVEMENT_NETS", false);
            resourceImprovements[ResourceImprovement.GROVE] = infos.getType<ImprovementType>("IMPROVEMENT_GROVE", false);

            richResourceDistributions = new List<Action<TileData>> { AddWealthyResources, AddRichCenterResources, AddRichSuburbResources, FarmingSpecialtyRich, GroveSpecialtyRich, FarmGroveMixRich, QuarrySpecialtyRich, CampSpecialtyRich, FoodPastureSpecialtyRich, PasturesCampsMixRich, MineSpecialtyRich };
            richResourceDistributionsCoastal = new List<Action<TileData>>(richResourceDistributions) { WaterSpecialityWithFoodOnLandRich, WaterSpecialityWithProductionOnLandRich };
            normalResourceDistributions = new List<Action<TileData>> { AddSecondRingBonanzaResources, AddProductionRichResources, AddClusterResources, AddThirdRingBonanzaResources };
            normalResourceDistributionsCoastal = new List<Action<TileData>>(normalResourceDistributions) { WaterSpecialityWithFoodOnLandRich };
            poorResourceDistributions = new List<Action<TileData>> { AddClusterResources, AddSecondRingBonanzaResources };
            poorResourceDistributionsCoastal = new List<Action<TileData>>(poorResourceDistributions) { WaterSpecialityWithFoodOnLandRich };
        }

        public virtual int MapWidth { get; protected set; } = 36;
        public virtual int MapHeight { get; protected set; } = 28;
        public virtual int MinCitySiteDistance { get; protected set; } = 4;
        public virtual bool MapEdgesSafe { get; protected set; } = true;

        /// <summary>
        /// A map file's tiles replace generation: Build then only copies them.
        /// </summary>
        public virtual void AssignMapData(MapData mapData)
        {
            this.mapData = mapData;
            MapWidth = mapData.getMapWidth();
            MapHeight = mapData.getMapHeight();
            MapEdgesSafe = mapData.areMapEdgesSafe();
        }

        public virtual IEnumerable<TileData> GetTileData()
        {
            return Tiles;
        }

        public virtual int GetPlayerStart(PlayerType ePlayer)
        {
            return playerStarts.TryGetValue(ePlayer, out int iTileID) ? iTileID : -1;
        }

        public virtual void GetInvalidTilesForAI(PlayerType ePlayer, List<int> aiTiles)
        {
        }

        public virtual void GetPriorityTilesForAI(PlayerType ePlayer, List<int> aiTiles)
        {
        }

        /// <summary>
        /// Generates the whole map in order: land and sea from a height field, terrain by
        /// latitude and moisture, mountains and volcanoes, rain and rain shadow, rivers,
        /// vegetation, city sites, player starts and then resources around them.
        /// </summary>
        public virtual bool Build()
        {
            using (new UnityProfileScope("DefaultMapScript.Build"))
            {
                if (mapData != null)
                {
                    Tiles = mapData.getTilesData();
                    return Tiles.Count > 0;
                }

                if (MapWidth <= 0 || MapHeight <= 0)
                {
                    return false;
                }

                InitTiles();
                GenerateElevation();
                GenerateTerrain();

                AddMountains(random.Next(360), MountainPercent, 30, true, 20, 60, 30, 50.0);
                // A ridge runs north a third of the way in from the west edge, across the wind
                // (PrimaryWindDirection blows east), shaped with AddMountains' values. Desert falls
                // downwind of mountains; the rains after it leave those shadowed tiles alone.
                DrawDesertDefiningRidgeline(MapWidth / 3, 0, 90, 30, MapHeight, 20, 60, 30, 30);
                AddVolcanicMountains(-1, Math.Max(1, MapWidth * MapHeight / 1500));

                ResetDistances();
                MeasureMountainStrength();
                ApplyDesertShadows(PrimaryWindDirection, RainStrength);
                ExpandDesert();
                ShrinkDesert();
                ApplyOceanicRains();

                AddRivers();
                AddVegetation();

                ResetDistances();
                AddCitySites();
                AddPlayerStarts();

                if (mapParameters.IsMultiplayer())
                {
                    AddBalancedPlayerStartResources();
                }
                else
                {
                    AddRandomPlayerStartResources();
                }
                AddCitySiteResources();
                AddUnaffiliatedResources();
                MirrorResources();

                return true;
            }
        }

        /// <summary>
        /// Latitude runs 0 at the middle row to 90 at the top and bottom rows; the map's outer
        /// edge tiles are its boundary.
        /// </summary>
        protected virtual void InitTiles()
        {
            Tiles = new List<TileData>(MapWidth * MapHeight);
            for (int i = 0; i < MapWidth * MapHeight; i++)
            {
                TileData tile = new TileData(i);
                tile.miLatitude = Math.Abs(TileY(tile) * 2 - (MapHeight - 1)) * 90 / Math.Max(1, MapHeight);
                tile.mbBoundary = infos.utils().distanceFromEdge(i, MapWidth, MapHeight) == 0;
                Tiles.Add(tile);
            }
        }

        /// <summary>
        /// Tiles below the water level of a smooth height field become sea; the field falls off
        /// toward the map edges, so land gathers in the middle.
        /// </summary>
        protected virtual void GenerateElevation()
        {
            heightGen = new NoiseGenerator(MapWidth, MapHeight, random.NextSeed());
            heightGen.AddNoise(Math.Max(MapWidth, MapHeight) / 3.0f, 1.0f, 0.5f);
            heightGen.Normalize();

            List<float> afLevels = new List<float>();
            foreach (TileData tile in Tiles)
            {
                int iEdge = infos.utils().distanceFromEdge(tile.ID, MapWidth, MapHeight);
                float fFalloff = Math.Min(1.0f, iEdge / 3.0f);
                tile.miElevation = (int)(1000 * heightGen.GetValue(TileX(tile), TileY(tile)) * fFalloff);
                afLevels.Add(tile.miElevation);
            }

            afLevels.Sort();
            int iWaterLevel = (int)afLevels[Math.Min(afLevels.Count - 1, afLevels.Count * WaterPercent / 100)];
            int iHillLevel = (int)afLevels[Math.Min(afLevels.Count - 1, afLevels.Count * (100 - HillPercent) / 100)];

            foreach (TileData tile in Tiles)
            {
                if (tile.miElevation < iWaterLevel)
                {
                    tile.meTerrain = WATER_TERRAIN;
                    tile.meHeight = infos.Globals.COAST_HEIGHT;
                }
                else
                {
                    tile.meTerrain = TEMPERATE_TERRAIN;
                    tile.meHeight = (tile.miElevation >= iHillLevel) ? infos.Globals.HILL_HEIGHT : infos.Globals.DEFAULT_HEIGHT;
                }
            }
        }

        /// <summary>
        /// Land far from the equator turns to tundra; elsewhere a moisture field makes it lush,
        /// temperate or, in the warm half, tropical.
        /// </summary>
        protected virtual void GenerateTerrain()
        {
            NoiseGenerator moistureGen = new NoiseGenerator(MapWidth, MapHeight, random.NextSeed());
            moistureGen.AddNoise(Math.Max(MapWidth, MapHeight) / 4.0f, 1.0f, 0.5f);
            moistureGen.Normalize();

            foreach (TileData tile in Tiles)
            {
                if (IsWater(tile))
                {
                    continue;
                }

                float fMoisture = moistureGen.GetValue(TileX(tile), TileY(tile));
                if (tile.miLatitude >= TundraLatitude)
                {
                    tile.meTerrain = TUNDRA_TERRAIN;
                }
                else if (fMoisture > 0.66f)
                {
                    tile.meTerrain = LUSH_TERRAIN;
                }
                else if (fMoisture < 0.33f && tile.miLatitude <= CoolLatitude)
                {
                    tile.meTerrain = TROPICAL_TERRAIN;
                }
                else
                {
                    tile.meTerrain = TEMPERATE_TERRAIN;
                }
            }
        }

        /// <summary>
        /// Rivers start at high ground and follow the flow network down to the sea; about one
        /// river per 150 tiles is drawn.
        /// </summary>
        protected virtual void AddRivers()
        {
            using (new UnityProfileScope("DefaultMapScript.AddRivers"))
            {
                DoRiverConnections();

                List<TileData> sources = GetRiverSources().ToList();
                sources.Shuffle(random.NextSeed());

                Dictionary<int, TileData> riverTiles = new Dictionary<int, TileData>();
                int iNumRivers = Math.Max(1, MapWidth * MapHeight / 150);
                foreach (TileData source in sources)
                {
                    if (iNumRivers <= 0)
                    {
                        break;
                    }
                    if (riverTiles.ContainsKey(source.ID))
                    {
                        continue;
                    }

                    TileEdge edge = GetTangentialRiverFlowEdge(source) ?? GetRadialRiverFlowEdge(source);
                    if (edge != null)
                    {
                        DoRiver(edge, riverTiles);
                        iNumRivers--;
                    }
                }

                ResetDistances(false);
            }
        }

        /// <summary>
        /// Forest grows on lush and temperate land, scrub on tropical land; mountains, deserts,
        /// tundra and water stay bare.
        /// </summary>
        protected virtual void AddVegetation()
        {
            foreach (TileData tile in Tiles)
            {
                if (IsWater(tile) || IsMountainAny(tile) || tile.meVegetation != VegetationType.NONE)
                {
                    continue;
                }

                if ((tile.meTerrain == LUSH_TERRAIN || tile.meTerrain == TEMPERATE_TERRAIN) && random.Next(100) < ForestPercent)
                {
                    tile.meVegetation = FOREST_VEGETATION;
                }
                else if (tile.meTerrain == TROPICAL_TERRAIN && random.Next(100) < ScrubPercent)
                {
                    tile.meVegetation = SCRUB_VEGETATION;
                }
            }
        }

        /// <summary>
        /// City sites go on passable land away from the map edge, at least MinCitySiteDistance
        /// from each other; fresh water is tried first, then the rest in random order.
        /// </summary>
        protected virtual void AddCitySites()
        {
            using (new UnityProfileScope("DefaultMapScript.AddCitySites"))
            {
                List<TileData> candidates = Tiles.Where(x => !IsWater(x) && !IsMountainAny(x) && !x.mbBoundary && GetDistanceFromBoundary(x) > 2).ToList();
                candidates.Shuffle(random.NextSeed());
                candidates = candidates.OrderBy(x => IsFreshWaterAccess(x) ? 0 : 1).ToList();

                List<TileData> sites = new List<TileData>();
                foreach (TileData tile in candidates)
                {
                    if (sites.All(x => TileDistance(x.ID, tile.ID) >= MinCitySiteDistance))
                    {
                        tile.meCitySite = CitySiteType.ACTIVE;
                        tile.meVegetation = VegetationType.NONE;
                        sites.Add(tile);
                    }
                }
            }
        }

        /// <summary>
        /// Each player takes the city site farthest from the starts already given, so players
        /// spread over the land; that site becomes an active start.
        /// </summary>
        protected virtual void AddPlayerStarts()
        {
            List<TileData> sites = Tiles.Where(x => x.meCitySite == CitySiteType.ACTIVE).ToList();

            for (int i = 0; i < players.Count && sites.Count > 0; i++)
            {
                TileData bestSite = null;
                int iBestDistance = -1;
                foreach (TileData site in sites)
                {
                    int iDistance = (playerStarts.Count == 0) ? GetDistanceFromBoundary(site) : playerStarts.Values.Min(x => TileDistance(x, site.ID));
                    if (iDistance > iBestDistance)
                    {
                        iBestDistance = iDistance;
                        bestSite = site;
                    }
                }

                bestSite.meCitySite = CitySiteType.ACTIVE_START;
                playerStarts[(PlayerType)i] = bestSite.ID;
                sites.Remove(bestSite);
            }
        }

        //
        // TILES
        //

        protected virtual TileData GetTile(int iTileID)
        {
            return (iTileID >= 0 && iTileID < Tiles.Count) ? Tiles[iTileID] : null;
        }

        protected virtual TileData GetTile(int iX, int iY)
        {
            if (iX < 0 || iY < 0 || iX >= MapWidth || iY >= MapHeight)
            {
                return null;
            }
            return GetTile(iX + iY * MapWidth);
        }

        protected virtual TileData TileAdjacent(TileData tile, DirectionType dir)
        {
            if (tile == null)
            {
                return null;
            }
            return GetTile(infos.utils().tileIDAdjacent(tile.ID, dir, MapWidth, MapHeight));
        }

        protected virtual int TileX(TileData tile)
        {
            return tile.ID % MapWidth;
        }

        protected virtual int TileY(TileData tile)
        {
            return tile.ID / MapWidth;
        }

        protected virtual bool YIsEven(int iY)
        {
            return (iY % 2) == 0;
        }

        protected virtual int TileDistance(int iTileA, int iTileB)
        {
            return infos.utils().distance(iTileA % MapWidth, iTileA / MapWidth, iTileB % MapWidth, iTileB / MapWidth);
        }

        protected virtual int CountAdjacent(TileData tile, Func<TileData, bool> predicate)
        {
            int count = 0;
            for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
            {
                TileData adjTile = TileAdjacent(tile, dir);
                if (adjTile != null && predicate(adjTile))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// A 60-degree sector per direction: 0 degrees is east and angles turn toward north.
        /// </summary>
        protected virtual DirectionType AngleToDirection(int iAngle)
        {
            DirectionType[] aeDirections = { DirectionType.E, DirectionType.NE, DirectionType.NW, DirectionType.W, DirectionType.SW, DirectionType.SE };
            int iSector = (int)Math.Round((((iAngle % 360) + 360) % 360) / 60.0) % (int)DirectionType.NUM_TYPES;
            return aeDirections[iSector];
        }

        protected virtual bool IsWater(TileData tile)			{ return tile != null && tile.meTerrain == WATER_TERRAIN; }
        protected virtual bool IsMountainAny(TileData tile)		{ return tile != null && (tile.meHeight == infos.Globals.MOUNTAIN_HEIGHT || tile.meHeight == infos.Globals.VOLCANO_HEIGHT); }
        protected virtual bool IsFlat(TileData tile)			{ return tile != null && tile.meHeight == infos.Globals.DEFAULT_HEIGHT; }
        protected virtual bool IsFlatOrHills(TileData tile)		{ return tile != null && (tile.meHeight == infos.Globals.DEFAULT_HEIGHT || tile.meHeight == infos.Globals.HILL_HEIGHT); }
        protected virtual bool IsDesert(TileData tile)			{ return tile != null && tile.meTerrain == DESERT_TERRAIN; }
        protected virtual bool IsTundra(TileData tile)			{ return tile != null && tile.meTerrain == TUNDRA_TERRAIN; }
        protected virtual bool HasVegetation(TileData tile)		{ return tile != null && tile.meVegetation != VegetationType.NONE; }
        protected virtual bool IsForest(TileData tile)			{ return tile != null && FOREST_VEGETATION != VegetationType.NONE && tile.meVegetation == FOREST_VEGETATION; }
        protected virtual bool IsScrub(TileData tile)			{ return tile != null && SCRUB_VEGETATION != VegetationType.NONE && tile.meVegetation == SCRUB_VEGETATION; }

        //
        // DISTANCES
        //

        /// <summary>
        /// Fills a cache with each tile's step distance to the nearest tile matching the test,
        /// breadth first from all of them at once; with none, every tile gets int.MaxValue.
        /// </summary>
        protected virtual void CalculateDistances(Dictionary<int, int> distances, Func<TileData, bool> isSource)
        {
            distances.Clear();
            ArrayDeque<TileData> queue = new ArrayDeque<TileData>();
            foreach (TileData tile in Tiles)
            {
                if (isSource(tile))
                {
                    distances[tile.ID] = 0;
                    queue.AddBack(tile);
                }
            }

            while (!queue.IsEmpty())
            {
                TileData tile = queue.RemoveFront();
                for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
                {
                    TileData adjTile = TileAdjacent(tile, dir);
                    if (adjTile != null && !distances.ContainsKey(adjTile.ID))
                    {
                        distances[adjTile.ID] = distances[tile.ID] + 1;
                        queue.AddBack(adjTile);
                    }
                }
            }

            foreach (TileData tile in Tiles)
            {
                distances.TryAdd(tile.ID, int.MaxValue);
            }
        }

        protected virtual void CalculateDistancesFromWater()		{ CalculateDistances(distancesFromWater, x => x.isWater(infos)); }
        protected virtual void CalculateDistancesFromLand()			{ CalculateDistances(distancesFromLand, x => !x.isWater(infos)); }
        protected virtual void CalculateDistancesFromSaltWater()	{ CalculateDistances(distancesFromOcean, x => x.isSaltWater(infos)); }
        protected virtual void CalculateDistancesFromRiver()		{ CalculateDistances(distancesFromRiver, IsRiver); }
        protected virtual void CalculateDistancesFromBoundary()		{ CalculateDistances(distancesFromBoundary, x => x.mbBoundary); }
        protected virtual void CalculateDistancesFromUrban()		{ CalculateDistances(distancesFromUrban, x => x.meTerrain == infos.Globals.URBAN_TERRAIN); }
        protected virtual void CalculateDistancesFromResource()		{ CalculateDistances(distancesFromResource, x => x.meResource != ResourceType.NONE); }

        /// <summary>
        /// The closest city site of any kind, in steps; int.MaxValue when the map has none.
        /// </summary>
        protected virtual int GetClosestCityDistance(TileData tile)
        {
            int iBest = int.MaxValue;
            foreach (TileData site in Tiles)
            {
                if (site.meCitySite != CitySiteType.NONE)
                {
                    iBest = Math.Min(iBest, TileDistance(site.ID, tile.ID));
                }
            }
            return iBest;
        }

        //
        // RIVERS
        //

        /// <summary>
        /// An edge's height is the mean of the height field on its two tiles.
        /// </summary>
        protected virtual float GetEdgeElevation(TileData tile, DirectionType dir)
        {
            float value = heightGen.GetValue(TileX(tile), TileY(tile));
            TileData adjTile = TileAdjacent(tile, dir);
            if (adjTile != null)
            {
                value = (value + heightGen.GetValue(TileX(adjTile), TileY(adjTile))) / 2.0f;
            }
            return value;
        }

        /// <summary>
        /// The third tile at the corner an edge flows toward: clockwise flow ends at the corner
        /// shared with the next edge clockwise, counter-clockwise flow at the previous one.
        /// </summary>
        protected virtual TileData GetFlowInTile(TileEdge edge)
        {
            int iStep = (edge.rot == RotationType.COUNTER_CLOCKWISE) ? -1 : 1;
            return TileAdjacent(edge.tile, infos.utils().wrapDirection(edge.edge, iStep));
        }

        //
        // RAIN
        //

        /// <summary>
        /// Moves a tile one step drier, at most once unless told to ignore earlier shadow; the
        /// strong form moves it two steps. Rain shadow never makes desert by itself.
        /// </summary>
        protected virtual void ApplyRainShadowToTile(TileData tile, bool bStrong, bool ignore_existing_shadow = false)
        {
            if (!ignore_existing_shadow && rainShadowTiles.Contains(tile.ID))
            {
                return;
            }
            if (!IsFlatOrHills(tile) || IsWater(tile))
            {
                return;
            }

            for (int iStep = (bStrong ? 2 : 1); iStep > 0; iStep--)
            {
                if (tile.meTerrain == WET_TERRAIN)
                {
                    tile.meTerrain = LUSH_TERRAIN;
                }
                else if (tile.meTerrain == LUSH_TERRAIN)
                {
                    tile.meTerrain = TEMPERATE_TERRAIN;
                }
                else if (tile.meTerrain == TEMPERATE_TERRAIN)
                {
                    tile.meTerrain = TROPICAL_TERRAIN;
                }
            }
            rainShadowTiles.Add(tile.ID);
        }

        //
        // MOUNTAINS
        //

        /// <summary>
        /// Draws one straight stretch of a mountain chain from (iOriginX, iOriginY), raising a
        /// row across the chain at each step. It stops early at the map edge or on meeting
        /// mountains that belong to another chain.
        /// </summary>
        protected virtual LineSegmentDestinationTile DrawMountainLineSegment(int iOriginX, int iOriginY, int iAngleInDegrees, int iLength, int iGapPercentChance, int iExtraWidePercent, int iMinPlateauLength, int iMaxPlateauLength, int iMinHillLength, int iMaxHillLength, List<int> mainLineTilesInThisMountainRange)
        {
            LineSegmentDestinationTile lineSegmentDestination = new LineSegmentDestinationTile() { dest_x = iOriginX, dest_y = iOriginY };

            double radians = Math.PI / 180.0 * iAngleInDegrees;
            double realX = iOriginX, realY = iOriginY;
            TileData previousTile = GetTile(iOriginX, iOriginY);

            for (int loopStep = 0; loopStep < iLength; loopStep++)
            {
                int numLowPercentilePicksOnMountainRow = GetRowWidth(iMountainVariationSampleCounter);
                iMountainVariationSampleCounter++;

                realX += Math.Cos(radians);
                realY += Math.Sin(radians);
                int iLoop_y = (int)Math.Round(realY);
                int dest = (int)Math.Round(YIsEven(iLoop_y) ? realX : realX + 0.5);

                TileData tile = GetTile(dest, iLoop_y);
                if (tile == null)
                {
                    lineSegmentDestination.bSegmentWentOffMapEdge = true;
                    break;
                }
                if (tile == previousTile)
                {
                    continue;
                }
                if (IsMountainAny(tile) && !mainLineTilesInThisMountainRange.Contains(tile.ID))
                {
                    lineSegmentDestination.bSegmentCollidedWithExistingMountains = true;
                    break;
                }

                iMountainChainTileCounter++;
                previousTile = tile;

                if (tile.meTerrain != WATER_TERRAIN)
                {
                    HeightType eHeight = (numLowPercentilePicksOnMountainRow == 0) ? infos.Globals.HILL_HEIGHT : infos.Globals.MOUNTAIN_HEIGHT;
                    lineSegmentDestination.dest_x = dest;
                    lineSegmentDestination.dest_y = iLoop_y;
                    tile.meHeight = eHeight;
                    tile.miTerrainFormationID.Set(iNextTerrainFormationID);
                    if (eHeight == infos.Globals.MOUNTAIN_HEIGHT)
                    {
                        mainLineTilesInThisMountainRange.Add(tile.ID);
                    }
                }

                int iPlateauLengthToUse = Math.Max(0, iMinPlateauLength);
                if (iMaxPlateauLength - iMinPlateauLength > 0)
                {
                    iPlateauLengthToUse += 1 + (int)(mountain_side_strip_plateau_variance.GetValue(iMountainChainTileCounter, 1) * (iMaxPlateauLength - iMinPlateauLength));
                }
                int iHillLengthToUse = Math.Max(0, iMinHillLength);
                if (iMaxHillLength - iMinHillLength > 0)
                {
                    iHillLengthToUse += 1 + (int)(mountain_side_strip_hill_variance.GetValue(iMountainChainTileCounter, 1) * (iMaxHillLength - iMinHillLength));
                }

                PopulateMountainRow(tile, iAngleInDegrees, 0, numLowPercentilePicksOnMountainRow, iGapPercentChance, iPlateauLengthToUse, iHillLengthToUse);
            }

            return lineSegmentDestination;
        }

        /// <summary>
        /// The width of the row at one sample of the variation noise: 0 leaves a gap in the
        /// chain, then 2, 3 and 4 as the sample falls in the wider percentile bands, and 5 for
        /// the widest band a terrain line may use.
        /// </summary>
        protected virtual int GetRowWidth(int iSample)
        {
            int iWidth = 0;
            if (mountain_normal_width.Any(x => x.x == iSample)) iWidth = 2;
            if (mountain_extra_width.Any(x => x.x == iSample)) iWidth = 3;
            if (mountain_width_four.Any(x => x.x == iSample) || terrain_width_four.Any(x => x.x == iSample)) iWidth = 4;
            if (terrain_width_five.Any(x => x.x == iSample)) iWidth = 5;
            return iWidth;
        }

        /// <summary>
        /// Raises the row across the chain at tile: mountains on both sides make up iWidth tiles
        /// with the main-line tile (an odd extra tile goes to a random side), then a plateau of
        /// hills, then scattered hills, stopping at water. The first iGap side tiles are skipped.
        /// </summary>
        protected virtual void PopulateMountainRow(TileData tile, int iAngleInDegrees, int iGap, int iWidth, int iGapAmount, int iPlateauLength, int iHillLength)
        {
            int iExtra = Math.Max(0, iWidth - 1);
            int iLeft = iExtra / 2 + ((iExtra % 2 == 1 && random.Next(2) == 0) ? 1 : 0);
            int iRight = iExtra - iLeft;

            PopulateMountainSide(tile, AngleToDirection(iAngleInDegrees + 90), iGap, iLeft, iPlateauLength, iHillLength);
            PopulateMountainSide(tile, AngleToDirection(iAngleInDegrees - 90), iGap, iRight, iPlateauLength, iHillLength);
        }

        protected virtual void PopulateMountainSide(TileData tile, DirectionType dir, int iGap, int iMountains, int iPlateauLength, int iHillLength)
        {
            TileData loopTile = tile;
            for (int i = 0; i < iGap + iMountains + iPlateauLength + iHillLength; i++)
            {
                loopTile = TileAdjacent(loopTile, dir);
                if (loopTile == null || IsWater(loopTile))
                {
                    return;
                }
                if (i < iGap)
                {
                    continue;
                }

                if (i < iGap + iMountains)
                {
                    loopTile.meHeight = infos.Globals.MOUNTAIN_HEIGHT;
                    loopTile.miTerrainFormationID.Set(iNextTerrainFormationID);
                }
                else if (!IsMountainAny(loopTile) && (i < iGap + iMountains + iPlateauLength || random.Next(2) == 0))
                {
                    loopTile.meHeight = infos.Globals.HILL_HEIGHT;
                }
            }
        }

        /// <summary>
        /// Draws a line of raised terrain from (iOriginX, iOriginY), one row across it per step
        /// with the width the variation noise gives, at most iMaxWidth; bSkipOrigin leaves the
        /// first tile to a line already drawn from the same point.
        /// </summary>
        protected virtual void DrawTerrainLineSegment(int iOriginX, int iOriginY, int iAngleInDegrees, int iLength, int iMaxWidth, int iTerrainFormationID, HeightType eHeight, TerrainType eTerrain = TerrainType.NONE, bool bSkipOrigin = false)
        {
            double radians = Math.PI / 180.0 * iAngleInDegrees;
            double realX = iOriginX, realY = iOriginY;

            for (int loopStep = 0; loopStep < iLength; loopStep++)
            {
                if (loopStep > 0 || bSkipOrigin)
                {
                    realX += Math.Cos(radians);
                    realY += Math.Sin(radians);
                }
                int iLoop_y = (int)Math.Round(realY);
                TileData tile = GetTile((int)Math.Round(YIsEven(iLoop_y) ? realX : realX + 0.5), iLoop_y);
                if (tile == null)
                {
                    return;
                }

                PopulateTerrainRow(tile, iAngleInDegrees, Math.Max(1, Math.Min(iMaxWidth, GetRowWidth(loopStep + 1))), iTerrainFormationID, eHeight, eTerrain);
            }
        }

        /// <summary>
        /// Raises iWidth tiles across the line at tile, tile itself first, the rest split over
        /// both sides; water and mountains are left as they are.
        /// </summary>
        protected virtual void PopulateTerrainRow(TileData tile, int iAngleInDegrees, int iWidth, int iTerrainFormationID, HeightType eHeight, TerrainType eTerrain = TerrainType.NONE)
        {
            SetTerrainRowTile(tile, iTerrainFormationID, eHeight, eTerrain);

            DirectionType[] aeSides = { AngleToDirection(iAngleInDegrees + 90), AngleToDirection(iAngleInDegrees - 90) };
            TileData[] aSideTiles = { tile, tile };
            for (int i = 1; i < iWidth; i++)
            {
                int iSide = i % 2;
                aSideTiles[iSide] = TileAdjacent(aSideTiles[iSide], aeSides[iSide]);
                if (aSideTiles[iSide] != null)
                {
                    SetTerrainRowTile(aSideTiles[iSide], iTerrainFormationID, eHeight, eTerrain);
                }
            }
        }

        protected virtual void SetTerrainRowTile(TileData tile, int iTerrainFormationID, HeightType eHeight, TerrainType eTerrain)
        {
            if (tile == null || IsWater(tile) || IsMountainAny(tile))
            {
                return;
            }

            tile.meHeight = eHeight;
            if (eTerrain != TerrainType.NONE)
            {
                tile.meTerrain = eTerrain;
            }
            tile.miTerrainFormationID.Set(iTerrainFormationID);
        }

        /// <summary>
        /// The width bands and side-strip noise of a chain live only while it is drawn.
        /// </summary>
        protected virtual void SideStripCleanup()
        {
            mountain_normal_width = new List<NoiseGenerator.TileValue>();
            mountain_extra_width = new List<NoiseGenerator.TileValue>();
            mountain_width_four = new List<NoiseGenerator.TileValue>();
            terrain_width_four = new List<NoiseGenerator.TileValue>();
            terrain_width_five = new List<NoiseGenerator.TileValue>();
            mountain_side_strip_plateau_variance = null;
            mountain_side_strip_hill_variance = null;
        }

        //
        // RESOURCES
        //

        /// <summary>
        /// The improvement a resource is worked with: the first of the script's improvements that
        /// the game data says is valid on it.
        /// </summary>
        protected virtual ResourceImprovement GetResourceImprovement(ResourceType resource)
        {
            foreach (KeyValuePair<ResourceImprovement, ImprovementType> kvp in resourceImprovements)
            {
                if (kvp.Value != ImprovementType.NONE && infos.Helpers.isImprovementResourceValid(kvp.Value, resource))
                {
                    return kvp.Key;
                }
            }
            return ResourceImprovement.NONE;
        }

        protected virtual ResourceCategory GetResourceCategory(ResourceType resource)
        {
            InfoResource info = infos.resource(resource);
            ResourceCategory category = ResourceCategory.NONE;
            if (info.mbFood) category |= ResourceCategory.FOOD;
            if (info.mbProduction) category |= ResourceCategory.PRODUCTION;
            if (info.mbLuxury) category |= ResourceCategory.LUXURY;
            if (info.mbLateGathered) category |= ResourceCategory.LATE_GATHERED;
            return category;
        }

        /// <summary>
        /// NONE matches every resource; combined categories match a resource in any of them.
        /// </summary>
        protected virtual bool IsResourceCategory(ResourceType resource, ResourceCategory category)
        {
            return category == ResourceCategory.NONE || (GetResourceCategory(resource) & category) != 0;
        }

        /// <summary>
        /// A resource goes on an empty, non-boundary tile that is not a city site or a mountain,
        /// on a terrain its data allows; net resources need salt water and all others land.
        /// </summary>
        protected virtual bool CanPlaceResource(TileData tile, ResourceType resource)
        {
            if (tile == null || resource == ResourceType.NONE || tile.mbBoundary || tile.meResource != ResourceType.NONE || tile.meCitySite != CitySiteType.NONE || IsMountainAny(tile))
            {
                return false;
            }
            if (infos.resource(resource).miProbThousand <= 0 && infos.resource(resource).miMinPerPlayer <= 0)
            {
                return false;
            }
            if ((GetResourceImprovement(resource) == ResourceImprovement.NETS) != tile.isSaltWater(infos))
            {
                return false;
            }
            if (IsWater(tile) && !tile.isSaltWater(infos))
            {
                return false;
            }

            bool[] abTerrainValid = infos.resource(resource).mabTerrainValid;
            return abTerrainValid == null || (tile.meTerrain != TerrainType.NONE && abTerrainValid[(int)tile.meTerrain]);
        }

        /// <summary>
        /// The tiles in rings iMinRing to iMaxRing around the site, nearer rings first and in
        /// random order within a ring.
        /// </summary>
        protected virtual List<TileData> GetRingTiles(TileData siteTile, int iMinRing, int iMaxRing)
        {
            List<TileData> ringTiles = new List<TileData>();
            for (int iRing = iMinRing; iRing <= iMaxRing; iRing++)
            {
                List<TileData> ring = infos.utils().calculateTileRingIds(siteTile.ID, iRing, MapWidth, MapHeight).Where(x => x >= 0).Select(x => GetTile(x)).Where(x => x != null).ToList();
                ring.Shuffle(random.NextSeed());
                ringTiles.AddRange(ring);
            }
            return ringTiles;
        }

        /// <summary>
        /// Picks tiles for up to iMax resources, each drawn from the candidates for its tile in
        /// random order. Nothing is placed and the result is empty when fewer than iMin are
        /// found; otherwise the picks are placed unless bPlace is false.
        /// </summary>
        protected virtual Dictionary<int, ResourceType> PlaceRingResources(TileData siteTile, int iMinRing, int iMaxRing, int iMin, int iMax, List<ResourceType> candidates, bool bPlace = true)
        {
            Dictionary<int, ResourceType> picked = new Dictionary<int, ResourceType>();
            if (iMax <= 0 || candidates.Count == 0)
            {
                return picked;
            }

            foreach (TileData tile in GetRingTiles(siteTile, iMinRing, iMaxRing))
            {
                if (picked.Count >= iMax)
                {
                    break;
                }

                List<ResourceType> valid = candidates.Where(x => CanPlaceResource(tile, x)).ToList();
                if (valid.Count > 0)
                {
                    picked[tile.ID] = valid[random.Next(valid.Count)];
                }
            }

            if (picked.Count < iMin)
            {
                picked.Clear();
            }
            else if (bPlace)
            {
                PlaceResources(picked);
            }
            return picked;
        }

        protected virtual List<ResourceType> GetResourceCandidates(ResourceCategory category, ResourceImprovement improvement)
        {
            List<ResourceType> candidates = new List<ResourceType>();
            for (ResourceType resource = 0; resource < infos.resourcesNum(); resource++)
            {
                if (IsResourceCategory(resource, category) && (improvement == ResourceImprovement.NONE || GetResourceImprovement(resource) == improvement))
                {
                    candidates.Add(resource);
                }
            }
            return candidates;
        }

        protected virtual Dictionary<int, ResourceType> PlaceRingResourcesVarious(TileData siteTile, ResourceCategory category, int iMinRing, int iMaxRing, int iMin, int iMax)
        {
            return PlaceRingResources(siteTile, iMinRing, iMaxRing, iMin, iMax, GetResourceCandidates(category, ResourceImprovement.NONE));
        }

        protected virtual Dictionary<int, ResourceType> PlaceRingResourcesByImprovementType(ResourceImprovement improvement, ResourceCategory category, TileData siteTile, int iMinRing, int iMaxRing, int iMin, int iMax)
        {
            return PlaceRingResources(siteTile, iMinRing, iMaxRing, iMin, iMax, GetResourceCandidates(category, improvement));
        }

        /// <summary>
        /// Places copies of one resource type; tileResources, when given, are picks made
        /// earlier for the same group and are placed together with these.
        /// </summary>
        protected virtual Dictionary<int, ResourceType> PlaceRingResourcesSpecific(TileData siteTile, ResourceType resource, int iMinRing, int iMaxRing, int iMin, int iMax, IDictionary<int, ResourceType> tileResources = null, int exitAfter = int.MaxValue)
        {
            Dictionary<int, ResourceType> picked = PlaceRingResources(siteTile, iMinRing, iMaxRing, iMin, Math.Min(iMax, exitAfter), new List<ResourceType> { resource });
            if (tileResources != null && picked.Count >= iMin)
            {
                PlaceResources(tileResources.Where(x => GetTile(x.Key).meResource == ResourceType.NONE).ToDictionary(x => x.Key, x => x.Value));
            }
            return picked;
        }

        /// <summary>
        /// Finds iMin to iMax tiles for a single resource type of the category, trying the types
        /// in random order and at most exitAfter of them. The picks are returned, not placed.
        /// </summary>
        protected virtual Dictionary<int, ResourceType> PlaceRingResourcesSingleType(ResourceCategory category, TileData siteTile, int iMinRing, int iMaxRing, int iMin, int iMax, int exitAfter = int.MaxValue)
        {
            List<ResourceType> candidates = GetResourceCandidates(category, ResourceImprovement.NONE);
            candidates.Shuffle(random.NextSeed());

            foreach (ResourceType resource in candidates.Take(exitAfter))
            {
                Dictionary<int, ResourceType> picked = PlaceRingResources(siteTile, iMinRing, iMaxRing, Math.Max(1, iMin), iMax, new List<ResourceType> { resource }, false);
                if (picked.Count > 0)
                {
                    return picked;
                }
            }
            return new Dictionary<int, ResourceType>();
        }

        //
        // FIELDS
        //

        protected MapParameters mapParameters;
        protected Infos infos;
        protected Ixretec.SystemCore.Random random;
        protected MapData mapData = null;
        protected List<TileData> Tiles = new List<TileData>();
        protected List<PlayerParameters> players;
        protected Dictionary<PlayerType, int> playerStarts = new Dictionary<PlayerType, int>();
        protected List<TerrainArea> terrainAreas = new List<TerrainArea>();

        protected bool DebugLog = false;
        protected bool DebugLogVerbose = false;
        protected bool MirrorMap = false;

        protected int WaterPercent = 40;
        protected int HillPercent = 8;
        protected double MountainPercent = 8.0;
        protected int ForestPercent = 30;
        protected int ScrubPercent = 25;
        protected int TundraLatitude = 75;
        protected int CoolLatitude = 50;
        protected DirectionType PrimaryWindDirection = DirectionType.E;
        protected int RainStrength = 6;
        protected int RainShadowAdjustment = 2;
        protected int MaxRainShadowLength = 6;
        protected int MaxRainDumpLength = 3;
        protected int CitySiteMaxResourceDistance = 5;
        protected ResourceDensityType ResourceDensity = ResourceDensityType.NORMAL;

        protected TerrainType WATER_TERRAIN;
        protected TerrainType LUSH_TERRAIN;
        protected TerrainType TEMPERATE_TERRAIN;
        protected TerrainType TROPICAL_TERRAIN;
        protected TerrainType DESERT_TERRAIN;
        protected TerrainType TUNDRA_TERRAIN;
        protected TerrainType WET_TERRAIN;
        protected VegetationType FOREST_VEGETATION;
        protected VegetationType SCRUB_VEGETATION;
        protected ResourceType IRON_RESOURCE;
        protected ResourceType HORSE_RESOURCE;
        protected ResourceType STONE_RESOURCE;
        protected ResourceType GOLD_RESOURCE;
        protected ResourceType SILVER_RESOURCE;
        protected ResourceType GEM_RESOURCE;
        protected Dictionary<ResourceImprovement, ImprovementType> resourceImprovements = new Dictionary<ResourceImprovement, ImprovementType>();

        protected NoiseGenerator heightGen;
        protected NoiseGenerator mountainVariationGen;
        protected NoiseGenerator mountain_side_strip_plateau_variance;
        protected NoiseGenerator mountain_side_strip_hill_variance;
        protected List<NoiseGenerator.TileValue> mountain_normal_width = new List<NoiseGenerator.TileValue>();
        protected List<NoiseGenerator.TileValue> mountain_extra_width = new List<NoiseGenerator.TileValue>();
        protected List<NoiseGenerator.TileValue> mountain_width_four = new List<NoiseGenerator.TileValue>();
        protected List<NoiseGenerator.TileValue> terrain_width_four = new List<NoiseGenerator.TileValue>();
        protected List<NoiseGenerator.TileValue> terrain_width_five = new List<NoiseGenerator.TileValue>();
        protected int iMountainVariationWidth = 256;
        protected int iMountainVariationSampleCounter = 1;
        protected int iMountainChainTileCounter = 0;
        protected int iNextTerrainFormationID = 0;
        protected int iMinSegments = 2;
        protected int iRandomSegments = 3;
        protected int iMaxMountainChains = 12;
        protected int iMinPlateauLengthForObedientMountainChains = 0;
        protected int iMaxPlateauLengthForObedientMountainChains = 1;
        protected int iMaxHillLengthForObedientMountainChains = 1;
        protected int iMinPlateauLengthForDisobedientMountainChains = 0;
        protected int iMaxPlateauLengthForDisobedientMountainChains = 1;
        protected int iMaxHillLengthForDisobedientMountainChains = 2;
        protected float fPlateauVarianceWavelength = 8.0f;
        protected float fHillVarianceWavelength = 6.0f;

        protected Dictionary<int, int> rainImpactsFromElevationData = new Dictionary<int, int>();
        protected HashSet<int> rainShadowTiles = new HashSet<int>();
        protected HashSet<int> precipitationTiles = new HashSet<int>();
        protected Dictionary<TileEdge, RiverSegment> riverConnections = new Dictionary<TileEdge, RiverSegment>();

        protected Dictionary<int, int> distancesFromLand = new Dictionary<int, int>();
        protected Dictionary<int, int> distancesFromWater = new Dictionary<int, int>();
        protected Dictionary<int, int> distancesFromOcean = new Dictionary<int, int>();
        protected Dictionary<int, int> distancesFromRiver = new Dictionary<int, int>();
        protected Dictionary<int, int> distancesFromBoundary = new Dictionary<int, int>();
        protected Dictionary<int, int> distancesFromUrban = new Dictionary<int, int>();
        protected Dictionary<int, int> distancesFromResource = new Dictionary<int, int>();
        protected Dictionary<int, bool> freshWaterAccess = new Dictionary<int, bool>();
        protected Dictionary<int, int> adjacentMountains = new Dictionary<int, int>();
        protected Dictionary<int, int> citySiteValues = new Dictionary<int, int>();
        protected Dictionary<int, int> reachablePercent = new Dictionary<int, int>();

        protected Dictionary<int, ResourceType> placedResources = new Dictionary<int, ResourceType>();
        protected Dictionary<ResourceType, int> resourceCounts = new Dictionary<ResourceType, int>();
        protected List<Action<TileData>> richResourceDistributions;
        protected List<Action<TileData>> richResourceDistributionsCoastal;
        protected List<Action<TileData>> normalResourceDistributions;
        protected List<Action<TileData>> normalResourceDistributionsCoastal;
        protected List<Action<TileData>> poorResourceDistributions;
        protected List<Action<TileData>> poorResourceDistributionsCoastal;
	}
}
