/*
 * Builds river networks and rainfall patterns for a generated map. River routing first makes a
 * RiverSegment in riverConnections for every usable clockwise tile edge, then grows routes
 * upstream from edges that drain into salt water, so each reached segment points at the next
 * segment downstream. DoRiver later follows those links from a chosen edge and writes the river
 * onto tiles through SetRiverRotation. River state is stored on only three sides of each tile, and
 * the other three sides are read and written through the neighbour. The distance and access
 * lookups are lazy caches emptied by ResetDistances, and river edits empty the river-distance
 * cache. The rain methods walk from the map edge opposite PrimaryWindDirection along that
 * direction, dumping rain on the side the walk came from and casting rain shadows past each
 * mountain.
 */
using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore
{
    public abstract partial class DefaultMapScript : IMapScriptInterface
    {
        /// <summary>
        /// Returns the river edge on this tile's own six sides whose segment has the lowest
        /// routePriority, counting only segments that already have a downstream connection; returns
        /// null when none qualifies. A priority of int.MaxValue can never win because the test is
        /// strict.
        /// </summary>
        protected virtual TileEdge GetTangentialRiverFlowEdge(TileData tile)
        {
            TileEdge bestEdge = null;
            int bestPriority = int.MaxValue;
            for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
            {
                TileEdge edge;
                // The clockwise form of the edge is the form DoRiverConnections uses as a key, so
                // it is looked up as is.
                edge = new TileEdge(tile, dir, RotationType.CLOCKWISE);
                if (riverConnections.TryGetValue(edge, out RiverSegment segment) && segment.connection != null)
                {
                    if (segment.routePriority < bestPriority)
                    {
                        bestPriority = segment.routePriority;
                        bestEdge = edge;
                    }
                }
                // A counter-clockwise edge is rewritten as the clockwise edge of the neighbour
                // seen from the other side, so it can match a stored key; it is null when that
                // neighbour is off the map.
                edge = NormalizeEdge(new TileEdge(tile, dir, RotationType.COUNTER_CLOCKWISE));
                if (edge != null && riverConnections.TryGetValue(edge, out segment) && segment.connection != null)
                {
                    if (segment.routePriority < bestPriority)
                    {
                        bestPriority = segment.routePriority;
                        bestEdge = edge;
                    }
                }
            }
            return bestEdge;
        }

        /// <summary>
        /// Like the tangential search, but over edges that belong to the six neighbours instead of
        /// to this tile. For each neighbour it takes the edge one wrapDirection step around from
        /// the neighbour's side that faces back at this tile, and keeps the connected segment with
        /// the lowest routePriority. Missing neighbours are skipped, and null comes back when
        /// nothing matches.
        /// </summary>
        protected virtual TileEdge GetRadialRiverFlowEdge(TileData tile)
        {
            TileEdge bestEdge = null;
            int bestPriority = int.MaxValue;
            for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
            {
                TileData adjTile = TileAdjacent(tile, dir);
                if (adjTile != null)
                {
                    var edge = new TileEdge(adjTile, infos.utils().wrapDirection(infos.utils().directionOpposite(dir), 1), RotationType.CLOCKWISE);
                    if (riverConnections.TryGetValue(edge, out RiverSegment segment) && segment.connection != null)
                    {
                        if (segment.routePriority < bestPriority)
                        {
                            bestPriority = segment.routePriority;
                            bestEdge = edge;
                        }
                    }
                }
            }
            return bestEdge;
        }

        /// <summary>
        /// Paints a river by following connection links downstream from tileEdge, recursing once
        /// per segment, so the call depth grows with the river's length. When it gives riverTiles,
        /// it gathers both tiles of each painted land edge, keyed by tile ID so repeats overwrite.
        /// The edge must already be a key of riverConnections.
        /// </summary>
        protected virtual void DoRiver(TileEdge tileEdge, Dictionary<int, TileData> riverTiles)
        {
            RiverSegment segment;
            // An edge outside riverConnections is never a valid river edge, so this asserts and
            // paints nothing.
            if (!riverConnections.TryGetValue(tileEdge, out segment))
            {
                IxretecAssert.Assert(false);
                return;
            }

            // A false result means the edge already carried a river (or the neighbour is off the
            // map), so the walk stops here. This is what ends the recursion when a new river joins
            // one painted earlier.
            if (!SetRiverRotation(tileEdge.tile, tileEdge.edge, tileEdge.rot))
            {
                return;
            }

            // An edge that borders water is cleared again, so the river mouth is not drawn along
            // the shore. Its tiles are then left out of riverTiles, but the walk still goes on.
            if (tileEdge.tile.isEdgeWater(infos, TileAdjacent(tileEdge.tile, tileEdge.edge)))
            {
                SetRiverRotation(tileEdge.tile, tileEdge.edge, RotationType.NONE);
            }
            else if (riverTiles != null)
            {
                // The tiles on both sides of the edge are recorded, so riverTiles holds the tiles
                // a river touches from either side.
                riverTiles[tileEdge.tile.ID] = tileEdge.tile;
                TileData adjTile = TileAdjacent(tileEdge.tile, tileEdge.edge);
                if (adjTile != null)
                {
                    riverTiles[adjTile.ID] = adjTile;
                }
            }

            // Delta edges are linked to themselves, so the walk ends at the sea; a segment without
            // a connection also ends it.
            if (segment.connection != null && !segment.connection.Equals(tileEdge))
            {
                DoRiver(segment.connection, riverTiles);
            }
        }

        /// <summary>
        /// Sets or clears the river flag on one side of a tile and returns whether the walk in
        /// DoRiver should carry on. W, SW and SE are stored on the tile itself. NW, NE and E are
        /// written as the neighbour's opposite side with the rotation reversed, so each shared edge
        /// has one stored value.
        /// </summary>
        protected virtual bool SetRiverRotation(TileData tile, DirectionType dir, RotationType rot)
        {
            var adjTile = TileAdjacent(tile, dir);
            // Laying a river on an edge that touches water changes nothing but still returns true,
            // so DoRiver carries on. Clearing with NONE skips this test and always reaches the
            // write.
            if (rot != RotationType.NONE)
            {
                if (IsWater(tile))
                {
                    return true;
                }
                if (adjTile != null && adjTile.isWater(infos))
                {
                    return true;
                }
            }

            var prevRotation = GetRiverRotation(tile, dir);
            // Reads as (prev is NONE) == (rot is NONE): it returns false when the edge keeps its
            // status, either staying clear or staying a river. So re-routing an existing river
            // with another rotation is refused too. For example, prev CLOCKWISE with rot
            // COUNTER_CLOCKWISE gives false == false, which is true, so it returns false.
            if (prevRotation == RotationType.NONE == (rot == RotationType.NONE))
            {
                return false;
            }
            // Directions outside these six fall through to the final return true without writing
            // anything.
            switch (dir)
            {
                case DirectionType.W:
                    tile.meRiverW = rot;
                    // Distances from rivers depend on every river edge, so the cached map is
                    // dropped and GetDistanceFromRiver rebuilds it on its next call.
                    distancesFromRiver.Clear();
                    break;
                case DirectionType.SW:
                    tile.meRiverSW = rot;
                    distancesFromRiver.Clear();
                    break;
                case DirectionType.SE:
                    tile.meRiverSE = rot;
                    distancesFromRiver.Clear();
                    break;
                // These sides have no field of their own; they recurse once into the neighbour,
                // whose opposite side is always W, SW or SE, so the recursion stops after one
                // step.
                case DirectionType.NW:
                case DirectionType.NE:
                case DirectionType.E:
                    if (adjTile == null)
                    {
                        return false;
                    }
                    // A rotation seen from one tile is the reverse when seen from the tile across
                    // the edge, so it is reversed along with the direction.
                    return SetRiverRotation(adjTile, infos.utils().directionOpposite(dir), infos.utils().reverseRotation(rot));
            }
            return true;
        }

        /// <summary>
        /// Maps an edge to its clockwise form, the form used as keys in riverConnections. Any
        /// rotation other than CLOCKWISE, NONE included, is moved to the neighbour's opposite side
        /// as CLOCKWISE. Null means the neighbour is off the map, and callers must check for it.
        /// </summary>
        protected virtual TileEdge NormalizeEdge(TileEdge tileEdge)
        {
            if (tileEdge.rot == RotationType.CLOCKWISE)
            {
                return tileEdge;
            }
            TileData adjTile = TileAdjacent(tileEdge.tile, tileEdge.edge);
            if (adjTile == null)
            {
                return null;
            }
            // For example, (tile A, E, COUNTER_CLOCKWISE) becomes (tile east of A, W, CLOCKWISE).
            return new TileEdge(adjTile, infos.utils().directionOpposite(tileEdge.edge), RotationType.CLOCKWISE);
        }

        /// <summary>
        /// Builds the routing graph in three phases: it makes a segment for every valid clockwise
        /// edge, seeds each edge that drains into salt water as its own outlet, then expands
        /// outward through upstream neighbours. Each segment is linked the first time it is
        /// reached, so it keeps the link from the edge that reached it first in queue order. Edges
        /// never reached keep a null connection, and the flow-edge searches skip them.
        /// </summary>
        protected virtual void DoRiverConnections()
        {
            using (new UnityProfileScope("DefaultMapScript.DoRiverConnections"))
            {
                // Every tile tries all six directions, so a shared boundary can be keyed twice,
                // once from each tile, as two separate clockwise edges.
                foreach (var tile in Tiles)
                {
                    for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
                    {
                        var tileEdge = new TileEdge(tile, dir, RotationType.CLOCKWISE);
                        if (IsValidRiverEdge(tileEdge))
                        {
                            // The elevation is stored once here, so later phases compare segments
                            // without asking GetEdgeElevation again.
                            riverConnections.Add(tileEdge, new RiverSegment() { elevation = GetEdgeElevation(tile, dir) });
                        }
                    }
                }

                var pq = new PriorityQueue<TileEdge>();

                // Seeds are linked to themselves; DoRiver treats that self-link as the end of a
                // river.
                foreach (var kvp in riverConnections)
                {
                    if (IsPotentialRiverDelta(kvp.Key))
                    {
                        kvp.Value.connection = kvp.Key;
                        // The seed cost is elevation scaled by 100 and cut down to an int, so an
                        // outlet at elevation 0.25 starts at 25 and lower outlets are expanded
                        // first.
                        kvp.Value.routePriority = (int)(100 * GetEdgeElevation(kvp.Key.tile, kvp.Key.edge));
                        pq.Enqueue(kvp.Key, kvp.Value.routePriority);
                    }
                }

                // The queue starts with the outlets and grows by one entry for each segment linked
                // here, so each segment is queued at most once.
                while (!pq.IsEmpty())
                {
                    var e = pq.Dequeue();
                    var segment = riverConnections[e];
                    // GetPrevEdges may give edges that are not keys of riverConnections;
                    // TryGetValue skips those.
                    foreach (var tileEdge in GetPrevEdges(e))
                    {
                        if (riverConnections.TryGetValue(tileEdge, out RiverSegment compSegment))
                        {
                            // Already-linked segments are left alone, which keeps the structure a
                            // tree and stops cycles.
                            if (compSegment.connection == null)
                            {
                                // A positive value means the downstream edge e is higher than the
                                // upstream candidate, so water would have to run uphill.
                                var elevDif = segment.elevation - compSegment.elevation;
                                compSegment.connection = e;
                                compSegment.routePriority = segment.routePriority;
                                // Running uphill costs 100 times more per unit of height than
                                // running downhill. For example, from priority 25 a candidate 0.1
                                // lower than e gets about 25 + 1000, while one 0.2 higher gets
                                // about 25 + 20.
                                if (elevDif > 0)
                                {
                                    compSegment.routePriority += (int)(10000 * elevDif);
                                }
                                else
                                {
                                    compSegment.routePriority -= (int)(100 * elevDif);
                                }
                                pq.Enqueue(tileEdge, compSegment.routePriority);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks river start tiles: land that is not tundra or desert, is a local height maximum
        /// along all three axes, and has no tundra neighbour. The result is a deferred LINQ query,
        /// so it is evaluated again, against the current tiles, each time it is enumerated.
        /// </summary>
        protected virtual IEnumerable<TileData> GetRiverSources()
        {
            return Tiles.Where(x => !x.isWater(infos)
                && !IsTundra(x)
                && !IsDesert(x)
                && IsLocalMax(x)
                && CountAdjacent(x, IsTundra) == 0
                && CountAdjacent(x, IsTundra) == 0);
        }

        /// <summary>
        /// An edge counts as a delta when the tile that GetFlowInTile gives for it is salt water;
        /// null tiles are rejected.
        /// </summary>
        protected virtual bool IsPotentialRiverDelta(TileEdge edge)
        {
            var tile = GetFlowInTile(edge);
            return tile != null && tile.isSaltWater(infos);
        }

        /// <summary>
        /// Turns a non-mountain tile into coastal-height water. Mountains are left untouched.
        /// </summary>
        protected virtual void MakeWater(TileData tile)
        {
            if (IsMountainAny(tile))
            {
                return;
            }

            // Every side is cleared first, so no river stays drawn along the new water tile; each
            // clear that changes something also drops the river-distance cache.
            for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
            {
                SetRiverRotation(tile, dir, RotationType.NONE);
            }

            tile.meTerrain = WATER_TERRAIN;
            tile.meHeight = infos.Globals.COAST_HEIGHT;
        }

        /// <summary>
        /// Checks the tile against the two neighbours on one axis, dir and its opposite, using raw
        /// heightGen values. Ties count as a maximum, since only a strictly higher neighbour
        /// rejects it. A missing neighbour also rejects it, so tiles at the map edge never pass
        /// along that axis.
        /// </summary>
        protected virtual bool IsLocalMax(TileData tile, DirectionType dir)
        {
            float value = heightGen.GetValue(TileX(tile), TileY(tile));
            TileData adjTile = TileAdjacent(tile, dir);
            if (adjTile == null || heightGen.GetValue(TileX(adjTile), TileY(adjTile)) > value)
            {
                return false;
            }
            // The opposite neighbour completes the axis, so E also checks W, NE also checks SW,
            // and SE also checks NW.
            adjTile = TileAdjacent(tile, infos.utils().directionOpposite(dir));
            if (adjTile == null || heightGen.GetValue(TileX(adjTile), TileY(adjTile)) > value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The mirror image of IsLocalMax: a strictly lower neighbour or a missing one rejects the
        /// tile, and equal heights pass.
        /// </summary>
        protected virtual bool IsLocalMin(TileData tile, DirectionType dir)
        {
            float value = heightGen.GetValue(TileX(tile), TileY(tile));
            TileData adjTile = TileAdjacent(tile, dir);
            if (adjTile == null || heightGen.GetValue(TileX(adjTile), TileY(adjTile)) < value)
            {
                return false;
            }
            adjTile = TileAdjacent(tile, infos.utils().directionOpposite(dir));
            if (adjTile == null || heightGen.GetValue(TileX(adjTile), TileY(adjTile)) < value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the tile is a ridge along at least one of the three axes.
        /// </summary>
        protected virtual bool IsLocalMaxAny(TileData tile)
        {
            return IsLocalMax(tile, DirectionType.E) || IsLocalMax(tile, DirectionType.NE) || IsLocalMax(tile, DirectionType.SE);
        }

        /// <summary>
        /// True only when the tile is a peak along all three axes, so all six neighbours exist and
        /// none is higher.
        /// </summary>
        protected virtual bool IsLocalMax(TileData tile)
        {
            return IsLocalMax(tile, DirectionType.E) && IsLocalMax(tile, DirectionType.NE) && IsLocalMax(tile, DirectionType.SE);
        }

        /// <summary>
        /// True when the tile is a valley along at least one of the three axes.
        /// </summary>
        protected virtual bool IsLocalMinAny(TileData tile)
        {
            return IsLocalMin(tile, DirectionType.E) || IsLocalMin(tile, DirectionType.NE) || IsLocalMin(tile, DirectionType.SE);
        }

        /// <summary>
        /// True only when all six neighbours exist and none is lower.
        /// </summary>
        protected virtual bool IsLocalMin(TileData tile)
        {
            return IsLocalMin(tile, DirectionType.E) && IsLocalMin(tile, DirectionType.NE) && IsLocalMin(tile, DirectionType.SE);
        }
        /// <summary>
        /// Lists the edges that meet the given edge at one of its ends, as candidates that could
        /// flow into it. The rotation picks the end: one rotation gives one end, the other gives
        /// the other end, and NONE gives both ends. Each end gives this tile's next side plus the
        /// boundary between the two neighbours meeting there. When the first neighbour is off the
        /// map, that boundary is given from the other neighbour with the rotation reversed.
        /// </summary>
        protected virtual IEnumerable<TileEdge> GetPrevEdges(TileEdge tileEdge)
        {
            // Every case has the same shape; only the directions turn with the edge, so a change
            // to one case should be copied to the other five.
            switch (tileEdge.edge)
            {
                case DirectionType.NE:
                    // For NE, the east end: this tile's E side, then the boundary between the E
                    // and NE neighbours.
                    if (tileEdge.rot != RotationType.CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.E, RotationType.COUNTER_CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.E);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.NW, RotationType.COUNTER_CLOCKWISE);
                        }
                        else
                        {
                            // The same boundary as the line above, described from the NE
                            // neighbour, so it is still found when the E neighbour is missing.
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.NE);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.SE, RotationType.CLOCKWISE);
                            }
                        }
                    }
                    // For NE, the north end: this tile's NW side, then the boundary between the NW
                    // and NE neighbours.
                    if (tileEdge.rot != RotationType.COUNTER_CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.NW, RotationType.CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.NW);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.E, RotationType.CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.NE);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.W, RotationType.COUNTER_CLOCKWISE);
                            }
                        }
                    }
                    break;
                case DirectionType.NW:
                    // For NW the west end comes with CLOCKWISE, so which rotation picks which end
                    // depends on the edge's direction.
                    if (tileEdge.rot != RotationType.COUNTER_CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.W, RotationType.CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.W);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.NE, RotationType.CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.NW);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.SW, RotationType.COUNTER_CLOCKWISE);
                            }
                        }
                    }
                    if (tileEdge.rot != RotationType.CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.NE, RotationType.COUNTER_CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.NE);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.W, RotationType.COUNTER_CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.NW);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.E, RotationType.CLOCKWISE);
                            }
                        }
                    }
                    break;
                case DirectionType.SE:
                    if (tileEdge.rot != RotationType.COUNTER_CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.E, RotationType.CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.E);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.SW, RotationType.CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.SE);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.NE, RotationType.COUNTER_CLOCKWISE);
                            }
                        }
                    }
                    if (tileEdge.rot != RotationType.CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.SW, RotationType.COUNTER_CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.SW);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.E, RotationType.COUNTER_CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.SE);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.W, RotationType.CLOCKWISE);
                            }
                        }
                    }
                    break;
                case DirectionType.SW:
                    if (tileEdge.rot != RotationType.CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.W, RotationType.COUNTER_CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.W);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.SE, RotationType.COUNTER_CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.SW);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.NW, RotationType.CLOCKWISE);
                            }
                        }
                    }
                    if (tileEdge.rot != RotationType.COUNTER_CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.SE, RotationType.CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.SE);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.W, RotationType.CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.SW);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.E, RotationType.COUNTER_CLOCKWISE);
                            }
                        }
                    }
                    break;
                case DirectionType.E:
                    if (tileEdge.rot != RotationType.CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.SE, RotationType.COUNTER_CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.SE);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.NE, RotationType.COUNTER_CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.E);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.SW, RotationType.CLOCKWISE);
                            }
                        }
                    }
                    if (tileEdge.rot != RotationType.COUNTER_CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.NE, RotationType.CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.NE);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.SE, RotationType.CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.E);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.NW, RotationType.COUNTER_CLOCKWISE);
                            }
                        }
                    }
                    break;
                case DirectionType.W:
                    if (tileEdge.rot != RotationType.COUNTER_CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.SW, RotationType.CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.SW);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.NW, RotationType.CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.W);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.SE, RotationType.COUNTER_CLOCKWISE);
                            }
                        }
                    }
                    if (tileEdge.rot != RotationType.CLOCKWISE)
                    {
                        yield return new TileEdge(tileEdge.tile, DirectionType.NW, RotationType.COUNTER_CLOCKWISE);
                        TileData adjTile = TileAdjacent(tileEdge.tile, DirectionType.NW);
                        if (adjTile != null)
                        {
                            yield return new TileEdge(adjTile, DirectionType.SW, RotationType.COUNTER_CLOCKWISE);
                        }
                        else
                        {
                            adjTile = TileAdjacent(tileEdge.tile, DirectionType.W);
                            if (adjTile != null)
                            {
                                yield return new TileEdge(adjTile, DirectionType.NE, RotationType.CLOCKWISE);
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Reads the river rotation on any of the six sides. Stored sides are returned directly;
        /// the other three are read from the neighbour's opposite side and reversed, so two tiles
        /// always agree about a shared edge.
        /// </summary>
        protected virtual RotationType GetRiverRotation(TileData tile, DirectionType dir)
        {
            switch (dir)
            {
                case DirectionType.W:
                    return tile.meRiverW;
                case DirectionType.SW:
                    return tile.meRiverSW;
                case DirectionType.SE:
                    return tile.meRiverSE;
                case DirectionType.NW:
                case DirectionType.NE:
                case DirectionType.E:
                    // With no neighbour there is no stored field, so an edge on the map border
                    // always reads as NONE.
                    var adjTile = TileAdjacent(tile, dir);
                    if (adjTile != null)
                    {
                        return infos.utils().reverseRotation(GetRiverRotation(adjTile, infos.utils().directionOpposite(dir)));
                    }
                    break;
            }

            return RotationType.NONE;
        }

        /// <summary>
        /// Empties every lazy per-tile cache so each is rebuilt on its next use. Callers must call
        /// it after terrain changes, since only river edits drop a cache on their own. Passing
        /// false keeps the boundary distances, the only cache that can be kept.
        /// </summary>
        protected virtual void ResetDistances(bool bResetDistancesFromBoundary = true)
        {
            distancesFromLand.Clear();
            distancesFromWater.Clear();
            distancesFromOcean.Clear();
            distancesFromRiver.Clear();
            if (bResetDistancesFromBoundary)
            {
                distancesFromBoundary.Clear();
            }
            freshWaterAccess.Clear();
            adjacentMountains.Clear();
            citySiteValues.Clear();
            reachablePercent.Clear();

            distancesFromUrban.Clear();
            distancesFromResource.Clear();
        }

        /// <summary>
        /// Lazily builds the full water-distance table on first use, or after a reset, then reads
        /// one tile's entry. An empty table is taken to mean not yet built.
        /// </summary>
        protected virtual int GetDistanceFromWater(TileData tile)
        {
            if (distancesFromWater.Count == 0)
            {
                CalculateDistancesFromWater();
            }

            return distancesFromWater[tile.ID];
        }

        /// <summary>
        /// Same lazy pattern as the water distance, over the land-distance table.
        /// </summary>
        protected virtual int GetDistanceFromLand(TileData tile)
        {
            if (distancesFromLand.Count == 0)
            {
                CalculateDistancesFromLand();
            }

            return distancesFromLand[tile.ID];
        }

        /// <summary>
        /// Same lazy pattern; the salt-water distances live in distancesFromOcean.
        /// </summary>
        protected virtual int GetDistanceFromSaltWater(TileData tile)
        {
            if (distancesFromOcean.Count == 0)
            {
                CalculateDistancesFromSaltWater();
            }

            return distancesFromOcean[tile.ID];
        }

        /// <summary>
        /// Same lazy pattern; SetRiverRotation empties this table, so the first lookup after any
        /// river edit rebuilds it.
        /// </summary>
        protected virtual int GetDistanceFromRiver(TileData tile)
        {
            if (distancesFromRiver.Count == 0)
            {
                CalculateDistancesFromRiver();
            }

            return distancesFromRiver[tile.ID];
        }

        /// <summary>
        /// Lazily builds the boundary table, then caps the result by the distance to the map's
        /// outer edge plus one.
        /// </summary>
        protected virtual int GetDistanceFromBoundary(TileData tile)
        {
            if (distancesFromBoundary.Count == 0)
            {
                CalculateDistancesFromBoundary();
            }

            // For example, a tile on the outermost row has distanceFromEdge 0, so it reports at
            // most 1 whatever the table says.
            return Math.Min(infos.utils().distanceFromEdge(tile.ID, MapWidth, MapHeight) + 1,
                    distancesFromBoundary[tile.ID]);
        }

        /// <summary>
        /// Same lazy pattern over the urban-distance table.
        /// </summary>
        protected virtual int GetDistanceFromUrban(TileData tile)
        {
            if (distancesFromUrban.Count == 0)
            {
                CalculateDistancesFromUrban();
            }

            return distancesFromUrban[tile.ID];
        }

        /// <summary>
        /// Same lazy pattern over the resource-distance table.
        /// </summary>
        protected virtual int GetDistanceFromResource(TileData tile)
        {
            if (distancesFromResource.Count == 0)
            {
                CalculateDistancesFromResource();
            }

            return distancesFromResource[tile.ID];
        }

        /// <summary>
        /// Counts mountain neighbours and caches the count per tile ID. The cache is only emptied
        /// by ResetDistances, so a count can be stale after terrain edits.
        /// </summary>
        protected virtual int GetNumAdjacentMountains(TileData tile)
        {
            if (!adjacentMountains.TryGetValue(tile.ID, out int numMountains))
            {
                numMountains = 0;
                for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
                {
                    TileData adjTile = TileAdjacent(tile, dir);

                    // Neighbours flagged mbBoundary are never counted, whatever their terrain.
                    if (adjTile != null && !adjTile.mbBoundary)
                    {
                        if (IsMountainAny(adjTile))
                        {
                            numMountains++;
                        }
                    }
                }
                adjacentMountains[tile.ID] = numMountains;
            }

            return numMountains;
        }

        /// <summary>
        /// Caches per tile whether it is land with fresh water at hand: a river on any of its
        /// sides, or any neighbour that is fresh water. Water tiles always get false. The cache is
        /// only emptied by ResetDistances.
        /// </summary>
        protected virtual bool IsFreshWaterAccess(TileData tile)
        {
            if (!freshWaterAccess.TryGetValue(tile.ID, out bool bAccess))
            {
                bAccess = false;
                if (!IsWater(tile))
                {
                    if (IsRiver(tile))
                    {
                        bAccess = true;
                    }
                    else
                    {
                        // The first fresh-water neighbour is enough, so the loop stops there.
                        for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
                        {
                            TileData adjTile = TileAdjacent(tile, dir);
                            if (adjTile != null && adjTile.isFreshWater(infos))
                            {
                                bAccess = true;
                                break;
                            }
                        }
                    }
                }

                freshWaterAccess[tile.ID] = bAccess;
            }

            return bAccess;
        }

        /// <summary>
        /// A tile is a river tile when any of its six sides carries a rotation.
        /// </summary>
        protected virtual bool IsRiver(TileData tile)
        {
            return CountRiverEdges(tile) > 0;
        }

        /// <summary>
        /// Counts sides with a rotation from 0 to 6; the three sides stored on neighbours are read
        /// through GetRiverRotation.
        /// </summary>
        protected virtual int CountRiverEdges(TileData tile)
        {
            int count = 0;
            for (DirectionType dir = DirectionType.NW; dir < DirectionType.NUM_TYPES; dir++)
            {
                if (GetRiverRotation(tile, dir) != RotationType.NONE)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Decides whether an edge may join the routing graph. It needs a neighbour, must not be
        /// impassable and must not border salt water. On mirrored maps, edges whose flow-in tile
        /// lies near the middle column are refused as well.
        /// </summary>
        protected virtual bool IsValidRiverEdge(TileEdge tileEdge)
        {
            var adjTile = TileAdjacent(tileEdge.tile, tileEdge.edge);
            if (adjTile == null)
            {
                return false;
            }

            // For example, with MapWidth 40 the middle is column 20, so flow-in tiles in columns
            // 18 to 22 are refused.
            if (MirrorMap)
            {
                var flowInTile = GetFlowInTile(tileEdge);
                if (flowInTile != null && Math.Abs(TileX(flowInTile) - MapWidth / 2) <= 2)
                {
                    return false;
                }
            }

            // Salt-water edges are still refused after this; outlets are found instead through
            // GetFlowInTile in IsPotentialRiverDelta.
            if (tileEdge.tile.isEdgeImpassable(infos, adjTile))
            {
                return false;
            }

            if (tileEdge.tile.isEdgeSaltWater(infos, adjTile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds mountain influence into rainImpactsFromElevationData: every tile within range 3 of
        /// a mountain gains 4 minus its distance. For example, a tile at distance 1 gains 3 and one
        /// at distance 3 gains 1. Gains from several mountains add up, and the data is never
        /// cleared here, so calling this twice counts every mountain twice.
        /// </summary>
        protected virtual void MeasureMountainStrength()
        {
            var elevationRainRange = 4;
            var elevationRainRadius = elevationRainRange - 1;
            var tilesInRange = new List<int>();
            foreach (var tile in Tiles)
            {
                if (IsMountainAny(tile))
                {
                    tilesInRange.Clear();
                    // tilesInRange is cleared for each mountain because getTilesInRange fills the
                    // list it is given.
                    infos.utils().getTilesInRange(tile.ID, elevationRainRadius, MapWidth, MapHeight, tilesInRange);
                    foreach (var adjTileID in tilesInRange)
                    {
                        rainImpactsFromElevationData[adjTileID] = rainImpactsFromElevationData.GetOrDefault(adjTileID, 0) + (elevationRainRange - TileDistance(adjTileID, tile.ID));
                    }
                }
            }
        }

        /// <summary>
        /// Starts at each tile with no neighbour on the side opposite PrimaryWindDirection and
        /// walks in that direction to the map edge. At each mountain it dumps rain back toward the
        /// side it came from, up to a budget that shrinks but never falls below half of
        /// RainStrength. It then casts a shadow past the mountain, and handles the two flanks on
        /// any side without a neighbouring mountain.
        /// </summary>
        protected virtual void ApplyOceanicRains()
        {
            //iterate tiles without an adjacent tile in the direction facing the ocean
            var oceanDirection = PrimaryWindDirection;
            // The elevation influence is divided by this in integer steps, so a summed influence
            // of 9 becomes 2.
            var maxRainImpact = 4;
            // For example, RainStrength 6 and RainShadowAdjustment 2 give 6*2/3 + 1 = 5, so flank
            // shadows reach at most 5 tiles and flank rain at most 5/2 = 2 tiles.
            var shadowLengthAdjustedMax = RainStrength * 2 / 3 + RainShadowAdjustment / 2;
            var flankLength = shadowLengthAdjustedMax / 2;
            var tileDirectionOpposite = infos.utils().directionOpposite(oceanDirection);
            HashSet<int> firstPassTiles = new HashSet<int>();
            foreach (var tile in Tiles)
            {
                // An ID of -1 means no neighbour, so these are the tiles where each walk starts.
                var testOceanicTileID = infos.utils().tileIDAdjacent(tile.ID, tileDirectionOpposite, MapWidth, MapHeight);
                if (testOceanicTileID == -1)
                {
                    firstPassTiles.Add(tile.ID);
                }
            }

            foreach (var tileID in firstPassTiles)
            {
                // Each walk gets its own budget; with RainStrength 4 it starts at 6.
                var rainStrengthLeft = RainStrength * 3 / 2;
                // Each step moves one tile along oceanDirection and ends when the map edge gives
                // null.
                for (var tile = GetTile(tileID); tile != null; tile = TileAdjacent(tile, oceanDirection))
                {
                    var elevation = rainImpactsFromElevationData.GetOrDefault(tile.ID, 0) / maxRainImpact;
                    if (IsMountainAny(tile))
                    {
                        // The dump length is the smallest of the remaining budget, half the scaled
                        // elevation plus one, and MaxRainDumpLength. For example, budget 6,
                        // elevation 6 and a cap of 5 give 4.
                        var rainfall = Math.Min(rainStrengthLeft, elevation / 2 + 1);
                        rainfall = Math.Min(rainfall, MaxRainDumpLength);
                        DumpRain(tile, tileDirectionOpposite, rainfall, true);
                        // The budget never falls below (RainStrength + 1) / 2. With RainStrength
                        // 4, spending 4 out of 6 leaves max(2, 2) = 2.
                        rainStrengthLeft = Math.Max((RainStrength + 1) / 2, rainStrengthLeft - rainfall);

                        // The shadow grows with the mountain's scaled influence plus the
                        // adjustment, capped at MaxRainShadowLength, and is cast onward along
                        // oceanDirection.
                        var mainShadowLength = Math.Min(MaxRainShadowLength, elevation + RainShadowAdjustment);
                        ApplyRainShadow(tile, oceanDirection, mainShadowLength);

                        //center-left path if no major mountains
                        if (!PortSideOfTileHasMountain(tile, oceanDirection))
                        {
                            //left flank
                            var flankTile = TileAdjacent(tile, infos.utils().wrapDirection(oceanDirection, 4));
                            // The flank tile sits at offset 4; it gets only half its own scaled
                            // influence as rain, capped by flankLength, and its poor terrain is
                            // not made fertile.
                            if (flankTile != null)
                            {
                                var flankImpact = rainImpactsFromElevationData.GetOrDefault(flankTile.ID, 0) / maxRainImpact;
                                var flankRainfall = Math.Min(flankImpact / 2, flankLength);
                                DumpRain(flankTile, tileDirectionOpposite, flankRainfall);
                            }

                            //left flank shadow
                            var leftFlankShadowTile = TileAdjacent(tile, infos.utils().wrapDirection(oceanDirection, 5));
                            // The offset-5 neighbour casts its own, usually shorter, shadow,
                            // capped at shadowLengthAdjustedMax.
                            if (leftFlankShadowTile != null)
                            {
                                var flankShadowImpact = rainImpactsFromElevationData.GetOrDefault(leftFlankShadowTile.ID, 0) / maxRainImpact;
                                var flankShadowLength = Math.Min(flankShadowImpact + RainShadowAdjustment / 2, shadowLengthAdjustedMax);
                                ApplyRainShadow(leftFlankShadowTile, oceanDirection, flankShadowLength);
                            }
                        }

                        //center-right path if no major mountains
                        if (!StarboardSideOfTileHasMountain(tile, oceanDirection))
                        {
                            //right flank
                            var flankTile = TileAdjacent(tile, infos.utils().wrapDirection(oceanDirection, 2));
                            // Mirrors the left flank using the neighbour at offset 2.
                            if (flankTile != null)
                            {
                                var flankImpact = rainImpactsFromElevationData.GetOrDefault(flankTile.ID, 0) / maxRainImpact;
                                var flankRainfall = Math.Min(flankImpact / 2, flankLength);
                                DumpRain(flankTile, tileDirectionOpposite, flankRainfall);
                            }

                            //right flank shadow
                            var rightFlankShadowTile = TileAdjacent(tile, infos.utils().wrapDirection(oceanDirection, 1));
                            // Mirrors the left flank shadow using the neighbour at offset 1.
                            if (rightFlankShadowTile != null)
                            {
                                var flankShadowImpact = rainImpactsFromElevationData.GetOrDefault(rightFlankShadowTile.ID, 0) / maxRainImpact;
                                var flankShadowLength = Math.Min(flankShadowImpact + RainShadowAdjustment / 2, shadowLengthAdjustedMax);
                                ApplyRainShadow(rightFlankShadowTile, oceanDirection, flankShadowLength);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when either neighbour at wrapDirection offset 1 or 2 from main_direction is a
        /// mountain; missing neighbours count as no mountain.
        /// </summary>
        protected virtual bool StarboardSideOfTileHasMountain(TileData baseTile, DirectionType main_direction)
        {
            var tile = TileAdjacent(baseTile, infos.utils().wrapDirection(main_direction, 2));
            if (tile != null)
            {
                if (IsMountainAny(tile)) return true;
            }
            var tile2 = TileAdjacent(baseTile, infos.utils().wrapDirection(main_direction, 1));
            if (tile2 != null)
            {
                if (IsMountainAny(tile2)) return true;
            }
            return false;
        }

        /// <summary>
        /// The other side of main_direction: it checks the neighbours at offsets 4 and 5 the same
        /// way.
        /// </summary>
        protected virtual bool PortSideOfTileHasMountain(TileData baseTile, DirectionType main_direction)
        {
            var tile = TileAdjacent(baseTile, infos.utils().wrapDirection(main_direction, 4));
            if (tile != null)
            {
                if (IsMountainAny(tile)) return true;
            }
            var tile2 = TileAdjacent(baseTile, infos.utils().wrapDirection(main_direction, 5));
            if (tile2 != null)
            {
                if (IsMountainAny(tile2)) return true;
            }
            return false;
        }

        /// <summary>
        /// Rains on up to dump_length tiles in a line, starting one step from baseTile, which
        /// itself gets none. It stops early at the map edge, and a length of zero or less does
        /// nothing.
        /// </summary>
        protected virtual void DumpRain(TileData baseTile, DirectionType rainfall_direction, int dump_length, bool convertPoorToFertile = false, bool ignore_existing_rain = false)
        {
            var tile = baseTile;
            for (int i = 1; i <= dump_length; i++)
            {
                tile = TileAdjacent(tile, rainfall_direction);
                if (tile == null)
                {
                    return;
                }

                DumpRainOnTile(tile, convertPoorToFertile, ignore_existing_rain);
            }
        }

        /// <summary>
        /// Moves a flat or hill tile one step wetter and records it in precipitationTiles, so later
        /// calls leave it alone unless ignore_existing_rain is set. Tropical terrain becomes lush
        /// only when convertPoorToFertile is set and miLatitude is at most CoolLatitude; otherwise
        /// it becomes temperate.
        /// </summary>
        protected virtual void DumpRainOnTile(TileData tile, bool convertPoorToFertile = false, bool ignore_existing_rain = false)
        {
            // Without the flag, a tile already recorded in precipitationTiles is left alone, so no
            // tile is changed twice.
            if (ignore_existing_rain || !precipitationTiles.Contains(tile.ID))
            {
                if (IsFlatOrHills(tile))
                {
                    if (tile.meTerrain == TEMPERATE_TERRAIN)
                    {
                        tile.meTerrain = LUSH_TERRAIN;
                        precipitationTiles.Add(tile.ID);
                    }
                    else if (tile.meTerrain == TROPICAL_TERRAIN)
                    {
                        if (convertPoorToFertile && tile.miLatitude <= CoolLatitude)
                        {
                            tile.meTerrain = LUSH_TERRAIN;
                        }
                        else
                        {
                            tile.meTerrain = TEMPERATE_TERRAIN;
                        }
                        precipitationTiles.Add(tile.ID);
                    }
                    else if (tile.meTerrain == TUNDRA_TERRAIN)
                    {
                        tile.meTerrain = TROPICAL_TERRAIN;
                        precipitationTiles.Add(tile.ID);
                    }
                    else if (tile.meTerrain == LUSH_TERRAIN && IsFlat(tile) && !convertPoorToFertile)
                    {
                        // A distance of 0 from a river or 1 from salt water means a river on its
                        // edge or the coast next door.
                        if (GetDistanceFromRiver(tile) == 0 || GetDistanceFromSaltWater(tile) == 1)
                        {
                            tile.meTerrain = WET_TERRAIN;
                            precipitationTiles.Add(tile.ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shades shadow_length tiles in a line past baseTile, stopping at the map edge. The first
        /// two tiles and the far half get the ordinary call; the tiles in between get
        /// ApplyRainShadowToTile(tile, true, true).
        /// </summary>
        protected virtual void ApplyRainShadow(TileData baseTile, DirectionType shadow_direction, int shadow_length, bool ignore_existing_shadow = false)
        {
            var tile = baseTile;
            // For example, length 8 gives 5, so steps 1, 2 and 5 to 8 are ordinary and steps 3 and
            // 4 use the other form. For length 4 this gives 3, so every step is ordinary.
            int minShadowLength = (shadow_length / 2) + 1;
            for (int i = 1; i <= shadow_length; i++)
            {
                tile = TileAdjacent(tile, shadow_direction);
                if (tile == null)
                {
                    return;
                }

                // Steps 1 and 2 always take the ordinary form, even when the shadow is long.
                if (i >= minShadowLength || i <= 2)
                {
                    ApplyRainShadowToTile(tile, false, ignore_existing_shadow);
                }
                else
                {
                    ApplyRainShadowToTile(tile, true, true);
                }
            }
        }
    }
}
