using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Globalization;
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
            using (var unused1 = new UnityProfileScope("DefaultMapScript.AddMountains"))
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
                    iFaceAngle2 += iBendIntensity * iBendAmount;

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

                    double yFactor = cos;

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

                        realX += yFactor;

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
                    int strength = 2 * rainImpactsFromElevationData.GetOrDefault((int)stepTile.ID, 0) / blockStrengthDivider;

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
                                int portStrength = 2 * rainImpactsFromElevationData.GetOrDefault((int)portTile.ID, 0) / blockStrengthDivider;
                                int sideEffectStrength = Math.Min(portStrength, blockStrength);
                                ApplyDesert(portTile, downwindDir, sideEffectStrength, true);
                            }
                        }


                        if (!StarboardSideOfTileHasMountain(stepTile, downwindDir))
                        {
                            TileData starboardTile = TileAdjacent(stepTile, infos.utils().wrapDirection(downwindDir, 1));
                            if (starboardTile != null)
                            {
                                int portStrength = 2 * rainImpactsFromElevationData.GetOrDefault((int)starboardTile.ID, 0) / blockStrengthDivider;
                                int sideEffectStrength = Math.Min(portStrength, blockStrength);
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
                        iFaceAngle2 += iBendIntensity * iBendAmount;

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
	}
}
