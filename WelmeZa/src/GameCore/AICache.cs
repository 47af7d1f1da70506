using System;
using System.Collections.Generic;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    /// <summary>
    /// Work objects the AI reuses between searches, so a turn of unit moves does not allocate a
    /// path finder for every query.
    /// </summary>
    public class AICache
    {
        protected Game mpGame = null;
        protected ReleasePool<PathFinder> mpPathFinderPool = new ReleasePool<PathFinder>(() => new PathFinder());

        public AICache(Game pGame)
        {
            mpGame = pGame;
        }

        public virtual ReleasePool<PathFinder>.AcquireScope GetAreaPathFinderScoped()
        {
            return mpPathFinderPool.AcquireScoped();
        }

        /// <summary>
        /// A path finder for moves of pUnit from pFromTile. The search itself takes its rules from
        /// the tiles, so the flags only describe the query.
        /// </summary>
        public virtual ReleasePool<PathFinder>.AcquireScope GetPathfinderScoped(Tile pFromTile, Unit pUnit, bool bAttack, bool bDanger, bool bIgnoreUnits, TeamType eTeam)
        {
            return mpPathFinderPool.AcquireScoped();
        }
    }
}
