/*
 * Changes where a city may be founded and adds urban tiles around a site that has none when it is
 * used. Initialize applies every Harmony patch class in the assembly under one ID, and Shutdown
 * removes them by that ID. The first prefix gives the whole found-location answer, and the second
 * runs before the original method.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using WelmeZa.GameCore;
using Ixretec.SystemCore;
using WelmeZa.AppCore;
using HarmonyLib;


namespace SettleAnywhere
{
    public class SettleAnywhereClass : ModEntryPointAdapter
    {
        public const string MY_HARMONY_ID = "modauthor.SettleAnywhere.patch";
        public Harmony harmony;

        public override void Initialize(ModSettings modSettings)
        {
            // Shutdown uses this field, so Initialize must run first.
            harmony = new Harmony(MY_HARMONY_ID);
            harmony.PatchAll();


        }

        public override void Shutdown()
        {
            harmony.UnpatchAll(MY_HARMONY_ID);
        }




    }




    [HarmonyPatch(typeof(Tile), "isValidFoundLocation", new Type[] {typeof(TeamType), typeof(TeamType), typeof(bool) })]
    public class PatchSettleAnywhereClass
    {
        // Returning false skips the original method, so __result is the full answer. A tile is
        // rejected if it shows any city territory to eVisibilityTeam. On turns 0 and 1 it must
        // also be revealed urban with an active connected site.
        private static bool Prefix(ref bool __result, Tile __instance, TeamType eTeam, TeamType eVisibilityTeam, bool bCheckNoFoundConnection = true)
        {
            using (new UnityProfileScope("Tile.isValidFoundLocation", true))
            {
                if (__instance.getRevealedCityTerritory(eVisibilityTeam) != -1)
                {
                    __result = false;
                    return false;
                }

                if (__instance.game().getTurn() < 2)
                {
                    if (!__instance.isRevealedUrban(eVisibilityTeam))
                    {
                        __result = false;
                        return false;
                    }
                    if (!__instance.isConnectedCitySiteActive(eVisibilityTeam))
                    {
                        __result = false;
                        return false;
                    }
                }

                if (bCheckNoFoundConnection)
                {
                    if (__instance.isConnectedNoFound(eTeam, eVisibilityTeam))
                    {
                        __result = false;
                        return false;
                    }
                }

                __result = true;
                return false;
            }

        }

    }



    [HarmonyPatch(typeof(Tile), "makeCitySiteUsed", new Type[] { })]
    public class PatchSettleAnywhereFoundClass
    {
        // Urban tiles are generated only when no adjacent tile is urban, and the original method
        // still runs afterwards.
        private static void Prefix(Tile __instance)
        {
            if (__instance.countAdjacentUrban() == 0)
            {
                __instance.generateUrbanCitySite(1, 3);
            }
        }



    }

}
