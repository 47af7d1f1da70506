/*
 * Seeds the map's resources in several passes: bundles around each player start (a random or a
 * balanced variant), patterns for the other city sites, scattered resources on tiles far from any
 * city, and an optional mirror copy. Most passes keep a running quota, toPlace, and subtract the
 * Count returned by each PlaceRingResources helper call. Whatever is still owed is handed to
 * PlaceRingResourcesVarious as a fallback. PlaceResource writes a tile's resource and updates
 * placedResources and resourceCounts together. AddUnaffiliatedResources reads resourceCounts to
 * find which luxuries are still absent. City site patterns are lists of delegates, and one is
 * picked at random for each site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    public abstract partial class DefaultMapScript : IMapScriptInterface
    {
        /// <summary>
        /// Gives each player start a random bundle: a first batch shaped by coast or a random land
        /// theme, then a second themed batch. Both batches are sized from ResourceDensity, and each
        /// one is topped up to its quota when the themed picks come up short.
        /// </summary>
        protected virtual void AddRandomPlayerStartResources()
        {
            using UnityProfileScope _ = new UnityProfileScope("DefaultMapScript.AddPlayerStartResources");

            foreach (KeyValuePair<PlayerType, int> kvp in playerStarts)
            {
                TileData tile = GetTile(kvp.Value);
                // A start counts as coastal only when its salt-water distance is exactly 1; any
                // other distance takes the land branch.
                bool coastal = GetDistanceFromSaltWater(tile) == 1;

                // NORMAL keeps 2, POOR gives 1 and RICH gives 3, so the first quota
                // (extraProduction + 1) is 3, 2 or 4.
                int extraProduction = 2;

                switch (ResourceDensity)
                {
                    case ResourceDensityType.POOR:
                        extraProduction = 1;
                        break;
                    case ResourceDensityType.RICH:
                        extraProduction = 3;
                        break;
                }

                int toPlace = extraProduction + 1;

                if (coastal)
                {
                    // Coastal starts try one net luxury first, then ask for exactly the remaining
                    // count as net food.
                    toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.NETS, ResourceCategory.LUXURY, tile, 1, 4, 1, 1).Count;
                    toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.NETS, ResourceCategory.FOOD, tile, 1, 4, toPlace, toPlace).Count;
                }
                else
                {
                    // Picks one of four land themes with equal odds: pasture food, iron plus mine
                    // and quarry, quarry plus farm, or camps.
                    int choice = random.Next(4);

                    switch (choice)
                    {
                        case 0:
                            // One pasture food is asked for first, then the rest of the quota, so
                            // a shortfall in the first call is carried into the second.
                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.PASTURE, ResourceCategory.FOOD, tile, 2, 3, 1, 1).Count;
                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.PASTURE, ResourceCategory.FOOD, tile, 3, 4, toPlace, toPlace).Count;
                            break;
                        case 1:
                            toPlace -= PlaceRingResourcesSpecific(tile, IRON_RESOURCE, 2, 4, 1, 1).Count;
                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.MINE, ResourceCategory.LUXURY, tile, 2, 4, 1, 1).Count;
                            // Iron and a mine luxury use up two of the quota; the quarry call runs
                            // only if anything is still owed, for example 1 on NORMAL (3 - 2).
                            if (toPlace > 0)
                            {
                                toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.QUARRY, ResourceCategory.PRODUCTION, tile, 3, 4, toPlace, toPlace).Count;
                            }
                            break;
                        case 2:
                            // Asks quarries for one less than the quota, which leaves at least one
                            // slot for the farm food call.
                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.QUARRY, ResourceCategory.PRODUCTION, tile, 2, 4, toPlace - 1, toPlace - 1).Count;
                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.FARM, ResourceCategory.FOOD, tile, 3, 4, toPlace, toPlace).Count;
                            break;
                        case 3:
                            // The camp theme raises its quota by one, so NORMAL asks for 4 here
                            // instead of 3.
                            toPlace += 1;

                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.LUXURY, tile, 2, 4, 1, 1).Count;
                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.FOOD, tile, 2, 4, 1, 1).Count;
                            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.LUXURY, tile, 3, 4, toPlace, toPlace).Count;
                            if (toPlace > 0)
                            {
                                // Asks for one leftover camp when one is owed, and accepts one or
                                // two when more are owed.
                                int num = (toPlace > 1) ? 2 : 1;
                                toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.NONE, tile, 3, 4, 1, num).Count;
                            }
                            break;
                    }
                }

                // Adds a fresh quota on top of any shortfall. On NORMAL, if the first batch placed
                // all 3, toPlace goes from 0 to 3; if it placed only 2, toPlace goes from 1 to 4.
                toPlace += (extraProduction + 1);

                //add a more interesting resource here
                int choice2 = random.Next(8);
                // Values 6 and 7 match no case, so for those rolls the whole second quota goes to
                // the fallback at the end, as do cases 2 and 5 apart from their one placement.
                switch (choice2)
                {
                    case 0:
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.FARM, ResourceCategory.FOOD, tile, 3, 4, toPlace - 1, toPlace - 1).Count;
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.PASTURE, ResourceCategory.NONE, tile, 3, 4, toPlace, toPlace).Count;
                        break;
                    case 1:
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.MINE, ResourceCategory.LUXURY, tile, 3, 4, toPlace - 1, toPlace - 1).Count;
                        toPlace -= PlaceRingResourcesSpecific(tile, HORSE_RESOURCE, 2, 4, 1, 1).Count;
                        break;
                    case 2:
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.QUARRY, ResourceCategory.PRODUCTION, tile, 3, 4, 1, 1).Count;
                        break;
                    case 3:
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.LUXURY, tile, 3, 4, 1, 1).Count;
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.FOOD, tile, 3, 4, 1, 1).Count;
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.NONE, tile, 3, 4, toPlace, toPlace).Count;
                        break;
                    case 4:
                        toPlace -= PlaceRingResourcesSpecific(tile, HORSE_RESOURCE, 3, 4, 1, 1).Count;
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.PASTURE, ResourceCategory.FOOD, tile, 3, 4, toPlace, toPlace).Count;
                        break;
                    case 5:
                        toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.MINE, ResourceCategory.PRODUCTION, tile, 2, 4, 1, 1).Count;
                        break;
                }

                // Anything the themed calls could not place, including any debt left from the
                // first batch, is placed here as any category.
                if (toPlace > 0)
                {
                    //just make sure we place the resources we picked
                    PlaceRingResourcesVarious(tile, ResourceCategory.NONE, 3, 5, toPlace, toPlace);
                }
            }
        }
        /// <summary>
        /// Gives every start the same kind of extra food first, if possible, and then strategic and
        /// bonus resources plus a guaranteed farm.
        /// </summary>
        protected virtual void AddBalancedPlayerStartResources()
        {
            using UnityProfileScope _ = new UnityProfileScope("DefaultMapScript.AddPlayerStartResources");

            // NORMAL gives 1 extra food, RICH gives 2, and POOR gives none and also skips the
            // final extra food call.
            int extraFoodProduction = 1;
            bool needsAdditionalFood = true;
            switch (ResourceDensity)
            {
                case ResourceDensityType.POOR:
                    extraFoodProduction = 0;
                    needsAdditionalFood = false;
                    break;
                case ResourceDensityType.RICH:
                    extraFoodProduction = 2;
                    break;
            }

            //give balanced resources
            if (extraFoodProduction > 0)
            {
                //first try to match balanced resources in all rings
                ResourceCategory[] choices = new ResourceCategory[]
                {
                    ResourceCategory.FOOD | ResourceCategory.PRODUCTION,
                    ResourceCategory.FOOD | ResourceCategory.LUXURY
                };

                // The combined options are tried in order. Results from every start are gathered
                // and placed only if every start got its full share; otherwise the next option is
                // tried. If neither option fills every start, this step places nothing.
                foreach (ResourceCategory choice in choices)
                {
                    Dictionary<int, ResourceType> tileResources = new Dictionary<int, ResourceType>();

                    foreach (KeyValuePair<PlayerType, int> kvp in playerStarts)
                    {
                        TileData playerTile = GetTile(kvp.Value);

                        tileResources.Merge(PlaceRingResourcesSingleType(choice, playerTile, 3, 2 + extraFoodProduction, extraFoodProduction, extraFoodProduction));
                    }

                    // With 4 players on RICH, 8 entries are needed (4 × 2). One short start
                    // rejects this option for all players, which keeps the starts even.
                    if (tileResources.Count == playerStarts.Count * extraFoodProduction)
                    {
                        PlaceResources(tileResources);
                        break;
                    }
                    // couldn't find enough of this option, let's try again!
                }
            }

            //just add unidentified resources somewhere near the city, try to get horses and iron both, but if not then just get bonus resources

            foreach (KeyValuePair<PlayerType, int> kvp in playerStarts)
            {
                // This part runs for every density, including POOR.
                TileData tile = GetTile(kvp.Value);

                // Two resources are owed. Iron and horses are tried first; stone and then any
                // category are used only to cover whatever is still missing.
                int toPlace = 2;

                //place 2 resources from this list
                toPlace -= PlaceRingResourcesSpecific(tile, IRON_RESOURCE, 2, 3, 1, 1).Count;
                toPlace -= PlaceRingResourcesSpecific(tile, HORSE_RESOURCE, 2, 3, 1, 1).Count;

                if (toPlace > 0)
                {
                    toPlace -= PlaceRingResourcesSpecific(tile, STONE_RESOURCE, 2, 3, 1, 1).Count;
                }
                if (toPlace > 0)
                {
                    PlaceRingResourcesVarious(tile, ResourceCategory.NONE, 3, 3, toPlace, toPlace);
                }

                //add farm that can be upgraded to bread as a guaruntee
                PlaceRingResourcesByImprovementType(ResourceImprovement.FARM, ResourceCategory.FOOD, tile, 3, 3, 1, 1);

                // Adds 1 (NORMAL) or 2 (RICH) more food. It is skipped on POOR, where the count
                // would be 0.
                if (needsAdditionalFood)
                {
                    PlaceRingResourcesSingleType(ResourceCategory.FOOD, tile, 4, 4, extraFoodProduction, extraFoodProduction);
                }
            }

        }
        /// <summary>
        /// Splits the city sites that are not player starts into three shuffled slices and gives
        /// each site a randomly chosen pattern from that slice's delegate lists, with separate
        /// lists for coastal sites.
        /// </summary>
        protected virtual void AddCitySiteResources()
        {
            using UnityProfileScope _ = new UnityProfileScope("DefaultMapScript.AddCitySiteResources");

            // NORMAL uses 25% and 25%, RICH uses 10% and 50%, and POOR uses 50% and 10%. What is
            // left after both goes to the third slice.
            int poorPercent = 25;
            int normalPercent = 25;

            switch (ResourceDensity)
            {
                case ResourceDensityType.RICH:
                    poorPercent = 10;
                    normalPercent = 50;
                    break;
                case ResourceDensityType.POOR:
                    poorPercent = 50;
                    normalPercent = 10;
                    break;
            }

            // Player start tiles are left out because their bundles come from the player start
            // methods.
            List<TileData> tiles = Tiles.Where(x => x.meCitySite != CitySiteType.NONE && !playerStarts.ContainsValue(x.ID)).ToList();
            tiles.Shuffle(random.NextSeed());

            // Integer division rounds down, and the third count takes the remainder, so the three
            // slices cover every tile exactly. With 20 sites on RICH: 2, 10 and 8.
            int desiredPoor = tiles.Count * poorPercent / 100;
            int desiredNormal = tiles.Count * normalPercent / 100;
            int desiredRich = tiles.Count - desiredPoor - desiredNormal;

            // The slices are consecutive in the shuffled list: indexes 0 to desiredNormal-1, then
            // the next desiredRich, then the last desiredPoor.
            for (int i = 0; i < desiredNormal; i++)
            {
                if (GetDistanceFromSaltWater(tiles[i]) == 1)
                {
                    InvokeRandomCitySiteResourceDistribution(richResourceDistributionsCoastal, tiles[i]);
                }
                else
                {
                    InvokeRandomCitySiteResourceDistribution(richResourceDistributions, tiles[i]);
                }
            }
            for (int i = 0; i < desiredRich; i++)
            {
                if (GetDistanceFromSaltWater(tiles[desiredNormal + i]) == 1)
                {
                    InvokeRandomCitySiteResourceDistribution(normalResourceDistributionsCoastal, tiles[desiredNormal + i]);
                }
                else
                {
                    InvokeRandomCitySiteResourceDistribution(normalResourceDistributions, tiles[desiredNormal + i]);
                }
            }
            for (int i = 0; i < desiredPoor; i++)
            {
                if (GetDistanceFromSaltWater(tiles[desiredNormal + desiredRich + i]) == 1)
                {
                    InvokeRandomCitySiteResourceDistribution(poorResourceDistributionsCoastal, tiles[desiredNormal + desiredRich + i]);
                }
                else
                {
                    InvokeRandomCitySiteResourceDistribution(poorResourceDistributions, tiles[desiredNormal + desiredRich + i]);
                }
            }
        }
        /// <summary>
        /// Fills tiles outside every city's reach. First, one copy of each luxury that can appear
        /// but has not been placed yet; then at most one resource for each tile, chosen by minimum
        /// counts or a random roll.
        /// </summary>
        protected virtual void AddUnaffiliatedResources()
        {
            // A percentage that scales each resource's probability: 67 on POOR, 100 on NORMAL and
            // 150 on RICH.
            int updatedChance = 100;

            switch (ResourceDensity)
            {
                case ResourceDensityType.POOR:
                    updatedChance = 67;
                    break;
                case ResourceDensityType.RICH:
                    updatedChance = 150;
                    break;
            }

            using UnityProfileScope _ = new UnityProfileScope("DefaultMapScript.AddUnaffiliatedResources");

            List<TileData> appropriateTiles = new List<TileData>();
            for (int y = 0; y < MapHeight; y++)
            {
                for (int x = 0; x < MapWidth; x++)
                {
                    TileData tile = GetTile(x, y);

                    // Only tiles farther than CitySiteMaxResourceDistance from the nearest city
                    // qualify, which keeps this pass away from the city site patterns.
                    if (GetClosestCityDistance(tile) > CitySiteMaxResourceDistance)
                    {
                        appropriateTiles.Add(tile);
                    }
                }
            }

            appropriateTiles.Shuffle(random.NextSeed());

            List<ResourceType> resourcesCopy = new List<ResourceType>();
            // ResourceType is walked as a number from 0 up to resourcesNum, so each type is
            // checked once.
            for (ResourceType resourceType = 0; resourceType < infos.resourcesNum(); resourceType++)
            {
                if (infos.resource(resourceType).miProbThousand > 0 && resourceCounts.GetOrDefault(resourceType, 0) == 0)
                {//this is something we need to add from the preferences if available

                    if (IsResourceCategory(resourceType, ResourceCategory.LUXURY) == true)
                    {
                        resourcesCopy.Add(resourceType);
                    }
                }
            }

            resourcesCopy.Shuffle(random.NextSeed());

            // Each missing luxury goes on the first shuffled tile that accepts it; the break keeps
            // it to a single copy.
            foreach (ResourceType resourceType in resourcesCopy)
            {
                foreach (TileData tile in appropriateTiles)
                {
                    if (CanPlaceResource(tile, resourceType) == true)
                    {
                        PlaceResource(tile, resourceType);

                        //welp we placed one, def dont want multiple of these
                        break;
                    }
                }
            }

            resourcesCopy.Clear();
            for (ResourceType resource = 0; resource < infos.resourcesNum(); resource++)
            {
                resourcesCopy.Add(resource);
            }

            // The resource order is reshuffled for each tile, so no type is always checked first.
            foreach (TileData tile in appropriateTiles)
            {
                resourcesCopy.Shuffle(random.NextSeed());

                foreach (ResourceType resourceType in resourcesCopy)
                {
                    // A type passes if the map still has fewer than miMinPerPlayer × the player
                    // count, or if the roll succeeds. With miProbThousand 5 and updatedChance 100
                    // the roll passes when it is below 500, about 0.5%.
                    if (resourceCounts.GetOrDefault(resourceType, 0) < infos.resource(resourceType).miMinPerPlayer * players.Count ||
                        random.Next(100000) < infos.resource(resourceType).miProbThousand * updatedChance)
                    {
                        if (CanPlaceResource(tile, resourceType) == true)
                        {
                            PlaceResource(tile, resourceType);

                            //placed a resource or hit it's minimum percentage this round
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When MirrorMap is set, copies each resource from the half starting at MapWidth / 2 onto
        /// its mirrored tile. It assigns meResource directly, so placedResources and resourceCounts
        /// are not updated.
        /// </summary>
        protected virtual void MirrorResources()
        {
            if (MirrorMap == false)
            {
                return;
            }

            for (int y = 0; y < MapHeight; y++)
            {
                for (int x = MapWidth / 2; x < MapWidth; x++)
                {
                    // Columns within 2 of the middle are where the two halves meet. For these, one
                    // tile of a mirrored pair is cleared at random, so the middle does not hold
                    // two copies close together.
                    bool bCentre = (Math.Abs(x - MapWidth / 2) <= 2);

                    TileData tileLHS = GetTile(x, y);
                    TileData tileRHS = GetTile(infos.utils().mirrorTileIDGrid(x, y, MapWidth / 2, MapWidth, MapHeight));

                    if (tileLHS != null && tileRHS != null)
                    {
                        tileRHS.meResource = tileLHS.meResource;

                        if (bCentre && tileLHS.meResource != ResourceType.NONE)
                        {
                            if (random.Next(2) == 0)
                            {
                                tileLHS.meResource = ResourceType.NONE;
                            }
                            else
                            {
                                tileRHS.meResource = ResourceType.NONE;
                            }
                        }

                        // Vegetation is cleared only on the tile that received the copy; the
                        // source tile had its vegetation handled when its resource was first
                        // placed.
                        if (tileRHS.meResource != ResourceType.NONE && infos.resource(tileRHS.meResource).mbClearVegetation)
                        {
                            tileRHS.meVegetation = VegetationType.NONE;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Places every entry of a tile ID to resource map through PlaceResource, so the counts
        /// stay in step.
        /// </summary>
        protected virtual void PlaceResources(IDictionary<int, ResourceType> tileResources)
        {
            foreach (KeyValuePair<int, ResourceType> kvp in tileResources)
            {
                PlaceResource(GetTile(kvp.Key), kvp.Value);
            }
        }
        /// <summary>
        /// Sets the resource, records it by tile ID in placedResources (overwriting any earlier
        /// entry for that tile), and increments that resource's count starting from 0.
        /// </summary>
        protected virtual void PlaceResource(TileData tile, ResourceType resource)
        {
            tile.meResource = resource;
            placedResources[tile.ID] = resource;

            resourceCounts[resource] = resourceCounts.GetOrDefault(resource, 0) + 1;

            if (infos.resource(resource).mbClearVegetation && tile.meVegetation != VegetationType.NONE)
            {
                tile.meVegetation = VegetationType.NONE;
            }
        }
        /// <summary>
        /// Runs one delegate, chosen with equal odds, from the given list on the tile. The list
        /// must not be empty, or there is no valid index to pick. When DebugLog is on, the chosen
        /// method's name is logged for that tile.
        /// </summary>
        protected virtual void InvokeRandomCitySiteResourceDistribution(List<Action<TileData>> resourceDistributionMethod, TileData tile)
        {
            int choice = random.Next(resourceDistributionMethod.Count);
            if (DebugLog == true)
            {
                UnityEngine.Debug.Log("Tile " + tile.ID + ": " + resourceDistributionMethod[choice].Method.Name);
            }
            resourceDistributionMethod[choice](tile);
        }
        /// <summary>
        /// Puts one resource of any kind in each ring from 2 out to CitySiteMaxResourceDistance,
        /// adds a production mine and a ring-3 food, and fills the rest of the 6. If that distance
        /// were 5, the loop would try four rings.
        /// </summary>
        protected virtual void AddWealthyResources(TileData siteTile) //6
        {
            int toPlace = 6;
            for (int i = 2; i <= CitySiteMaxResourceDistance; i++)
            {
                toPlace -= PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, i, i, 1, 1).Count;
            }
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.MINE, ResourceCategory.PRODUCTION, siteTile, 2, 4, 1, 1).Count;
            toPlace -= PlaceRingResourcesVarious(siteTile, ResourceCategory.FOOD, 3, 3, 1, 1).Count;

            if (toPlace > 0)
                PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 5, toPlace, toPlace);
        }
        /// <summary>
        /// Three resources of any kind and a late-gathered grove count against 4; luxuries fill the
        /// rest, so all 4 become luxuries if nothing else was placed.
        /// </summary>
        protected virtual void AddRichCenterResources(TileData siteTile)
        {
            int toPlace = 4;
            toPlace -= PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 2, 3, 3, 3).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.GROVE, ResourceCategory.LATE_GATHERED, siteTile, 5, 5, 1, 1).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.LUXURY, 4, 4, toPlace, toPlace);
        }
        /// <summary>
        /// A fixed pattern: one food, three of any kind, and one more food.
        /// </summary>
        protected virtual void AddSecondRingBonanzaResources(TileData siteTile)
        {
            PlaceRingResourcesVarious(siteTile, ResourceCategory.FOOD, 2, 2, 1, 1);
            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 3, 3, 3);
            PlaceRingResourcesVarious(siteTile, ResourceCategory.FOOD, 5, 5, 1, 1);
        }
        /// <summary>
        /// A mine and a quarry, then production for the rest of the 4, and any category for
        /// whatever production could not fill.
        /// </summary>
        protected virtual void AddProductionRichResources(TileData siteTile) //4 in 2-4 ring
        {
            int toPlace = 4;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.MINE, ResourceCategory.PRODUCTION, siteTile, 2, 4, 1, 1).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.QUARRY, ResourceCategory.PRODUCTION, siteTile, 2, 4, 1, 1).Count;
            toPlace -= PlaceRingResourcesSingleType(ResourceCategory.PRODUCTION, siteTile, 3, 5, toPlace, toPlace).Count;

            if (toPlace > 0)
                PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 4, toPlace, toPlace);
        }
        /// <summary>
        /// random.Next(3) gives 0 to 2, so the quota is 5 to 7. After one food, one late-gathered
        /// and two of any kind, the remainder (1 to 3 if all succeed) goes to the last call.
        /// </summary>
        protected virtual void AddRichSuburbResources(TileData siteTile) //5-7
        {
            int toPlace = 5 + random.Next(3);
            toPlace -= PlaceRingResourcesVarious(siteTile, ResourceCategory.FOOD, 3, 3, 1, 1).Count;
            toPlace -= PlaceRingResourcesVarious(siteTile, ResourceCategory.LATE_GATHERED, 3, 3, 1, 1).Count;
            toPlace -= PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 4, 2, 2).Count;
            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 4, 5, toPlace, toPlace);
        }
        /// <summary>
        /// Places one food, then two luxuries and two foods through the single-type helper. When a
        /// pair is fully placed, the pattern may add up to one more of the first type
        /// (random.Next(2) is 0 or 1), passing along that pair's result.
        /// </summary>
        protected virtual void AddClusterResources(TileData siteTile)
        {
            PlaceRingResourcesVarious(siteTile, ResourceCategory.FOOD, 2, 3, 1, 1);
            var luxuries = PlaceRingResourcesSingleType(ResourceCategory.LUXURY, siteTile, 3, 4, 2, 2, exitAfter: 1);

            if (luxuries.Count == 2)
            {
                PlaceRingResourcesSpecific(siteTile, luxuries.First().Value, 2, CitySiteMaxResourceDistance, 0, random.Next(2), luxuries, exitAfter: 1);
            }

            var food = PlaceRingResourcesSingleType(ResourceCategory.FOOD, siteTile, 3, 5, 2, 2, exitAfter: 1);

            if (food.Count == 2)
            {
                PlaceRingResourcesSpecific(siteTile, food.First().Value, 2, CitySiteMaxResourceDistance, 0, random.Next(2), food, exitAfter: 1);
            }
        }
        /// <summary>
        /// A fixed pattern: one luxury, two of any kind and two production.
        /// </summary>
        protected virtual void AddThirdRingBonanzaResources(TileData siteTile)
        {
            PlaceRingResourcesVarious(siteTile, ResourceCategory.LUXURY, 2, 2, 1, 1);
            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 4, 2, 2);
            PlaceRingResourcesVarious(siteTile, ResourceCategory.PRODUCTION, 4, 5, 2, 2);
        }
        /// <summary>
        /// Asks for four farm resources against 5, so at least 1 of any category is added in the
        /// fill call, and more if farms ran short.
        /// </summary>
        protected virtual void FarmingSpecialtyRich(TileData siteTile)     //5
        {
            int toPlace = 5;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.FARM, ResourceCategory.NONE, siteTile, 2, 4, 4, 4).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 5, toPlace, toPlace);
        }
        /// <summary>
        /// Four late-gathered groves against 6, which leaves at least 2 for the fill call.
        /// </summary>
        protected virtual void GroveSpecialtyRich(TileData siteTile)
        {
            int toPlace = 6;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.GROVE, ResourceCategory.LATE_GATHERED, siteTile, 2, 4, 4, 4).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 5, toPlace, toPlace);
        }
        /// <summary>
        /// Two farms and three groves use up the 5 only when all succeed; any shortfall goes to the
        /// fill call.
        /// </summary>
        protected virtual void FarmGroveMixRich(TileData siteTile)
        {
            int toPlace = 5;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.FARM, ResourceCategory.NONE, siteTile, 2, 3, 2, 2).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.GROVE, ResourceCategory.LATE_GATHERED, siteTile, 3, 4, 3, 3).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 5, toPlace, toPlace);
        }
        /// <summary>
        /// Four quarries against 5; the rest is placed as food, not any category.
        /// </summary>
        protected virtual void QuarrySpecialtyRich(TileData siteTile)
        {
            int toPlace = 5;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.QUARRY, ResourceCategory.PRODUCTION, siteTile, 2, 5, 4, 4).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.FOOD, 3, 4, toPlace, toPlace);
        }
        /// <summary>
        /// Counts a camp luxury and camp food against 4, then adds 2 for two more camps. If all
        /// succeed: 4 - 2 - 2 = 0, then 0 + 2 - 2 = 0, and the last call places nothing.
        /// </summary>
        protected virtual void CampSpecialtyRich(TileData siteTile)
        {
            int toPlace = 4;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.LUXURY, siteTile, 2, 4, 2, 2).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.FOOD, siteTile, 3, 4, toPlace, toPlace).Count;
            toPlace += 2;

            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.NONE, siteTile, 3, 5, 2, 2).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 4, toPlace, toPlace);
        }
        /// <summary>
        /// Four pasture foods against 5, with luxuries making up the difference.
        /// </summary>
        protected virtual void FoodPastureSpecialtyRich(TileData siteTile)
        {
            int toPlace = 5;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.PASTURE, ResourceCategory.FOOD, siteTile, 2, 4, 4, 4).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.LUXURY, 3, 4, toPlace, toPlace);
        }
        /// <summary>
        /// Two pasture foods and two camp luxuries, then camp food for the rest of the 6. If all
        /// succeed, the food call asks for 2 and nothing is left to fill.
        /// </summary>
        protected virtual void PasturesCampsMixRich(TileData siteTile)
        {
            int toPlace = 6;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.PASTURE, ResourceCategory.FOOD, siteTile, 3, 4, 2, 2).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.LUXURY, siteTile, 2, 4, 2, 2).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.CAMP, ResourceCategory.FOOD, siteTile, 3, 4, toPlace, toPlace).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 5, toPlace, toPlace);
        }
        /// <summary>
        /// The shuffle decides which of gold, silver and gems is tried first. Iron and two of that
        /// metal use the 3, and the other two metals are tried only for whatever is still owed.
        /// </summary>
        protected virtual void MineSpecialtyRich(TileData siteTile)
        {
            int toPlace = 3;

            var resources = new List<ResourceType>(3)
            {
                GOLD_RESOURCE,
                SILVER_RESOURCE,
                GEM_RESOURCE
            };

            resources.Shuffle(random.NextSeed());

            toPlace -= PlaceRingResourcesSpecific(siteTile, IRON_RESOURCE, 2, 4, 1, 1).Count;
            toPlace -= PlaceRingResourcesSpecific(siteTile, resources[0], 3, 4, 2, 2).Count;

            if (toPlace > 0)
                toPlace -= PlaceRingResourcesSpecific(siteTile, resources[1], 3, 4, toPlace, toPlace).Count;

            if (toPlace > 0)
                toPlace -= PlaceRingResourcesSpecific(siteTile, resources[2], 3, 5, toPlace, toPlace).Count;

            // toPlace + 1 always asks for at least one more resource; with all three placed, it
            // asks for exactly 1.
            PlaceRingResourcesVarious(siteTile, ResourceCategory.NONE, 3, 4, toPlace + 1, toPlace + 1);
        }
        /// <summary>
        /// One or two net luxuries, then net food for a range that ends at what is still owed. If
        /// one luxury lands, food asks for 3 to 4, and land food makes up the rest.
        /// </summary>
        protected virtual void WaterSpecialityWithFoodOnLandRich(TileData siteTile)
        {
            int toPlace = 5;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.NETS, ResourceCategory.LUXURY, siteTile, 1, 4, 1, 2).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.NETS, ResourceCategory.FOOD, siteTile, 2, 4, toPlace - 1, toPlace).Count;

            PlaceRingResourcesVarious(siteTile, ResourceCategory.FOOD, 3, 5, toPlace, toPlace) ;
        }
        /// <summary>
        /// One or two net luxuries, then net food for two fewer than the rest, then a mine and a
        /// quarry. With one luxury, food is asked for 3 (5 - 2).
        /// </summary>
        protected virtual void WaterSpecialityWithProductionOnLandRich(TileData siteTile)
        {
            int toPlace = 6;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.NETS, ResourceCategory.LUXURY, siteTile, 1, 4, 1, 2).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.NETS, ResourceCategory.FOOD, siteTile, 2, 4, toPlace - 2, toPlace - 2).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.MINE, ResourceCategory.PRODUCTION, siteTile, 3, 4, 1, 1).Count;
            toPlace -= PlaceRingResourcesByImprovementType(ResourceImprovement.QUARRY, ResourceCategory.PRODUCTION, siteTile, 3, 4, 1, 1).Count;
        }
    }
}
