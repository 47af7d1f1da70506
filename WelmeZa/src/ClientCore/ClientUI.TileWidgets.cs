/*
 * Builds and refreshes the overlay widgets that sit on map tiles in the client UI. These are a
 * tribe widget for tiles with a revealed tribe site, a build-progress widget for tiles with an
 * unfinished improvement, and the stacked text rows of a tile overlay (resource, improvement,
 * specialist, yields, adjacency bonuses, unit promotions). Widgets are created from named
 * templates on first use, keyed by tile ID, and each update writes keys, text, booleans and
 * positions onto a UIAttributeTag. Tile IDs go into tribeIDs and unfinishedImprovementIDs, and
 * cleanupImprovementWidgets later walks the second collection to remove stale progress widgets.
 * buildTileText keeps a per-tile high-water mark of rows in tileWidgetOverlayMaxYields, so rows
 * left over from a larger earlier build are hidden rather than destroyed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using UnityEngine;

namespace WelmeZa.ClientCore
{
    public partial class ClientUI : TextHelper, IUIEventListener
    {
        /// <summary>
        /// Refreshes one tile's tribe widget. It returns early with nothing changed for a null
        /// tile, a tile whose tribe improvement the active team has not revealed, or a tile with no
        /// tribe site. Otherwise it creates the template object if needed, records the tile ID and
        /// writes position, tribe colour, diplomacy icon, next-unit or next-develop countdown,
        /// crest, name and religion icons onto the tag.
        /// </summary>
        public virtual void updateTribeWidget(Tile tile)
        {
            if (tile == null)
                return;

            TeamType eActiveTeam = mManager.getActiveTeam();

            // "visible" means the active team currently sees the tile or the renderer is showing
            // the whole map. It gates only the countdown row, while the widget's own activity uses
            // the wider visibleHUD below.
            bool visible = tile.isVisible(eActiveTeam) || mManager.Renderer.isShowAllMap();

            // This tests revealed state, not current visibility, so a tribe site the team has seen
            // once keeps its widget even under fog.
            if (!tile.hasRevealedTribeImprovement(eActiveTeam))
                return;

            TribeType siteTribe = tile.getTribeSite();

            if (siteTribe == TribeType.NONE)
                return;

            int     iID = tile.getID();
            // The template is instantiated with "$" replaced by the tile ID, and the same ID is
            // used for the tag lookup below.
            string  widgetID = getTribeWidgetID(iID);

            // Create widget UI if we can
            if (!ui.TemplateObjectExists(widgetID))
                ui.CreateTemplateObject("TribeWidget", widgetID, new Dictionary<string, string> { { "$", iID.ToStringCached() } });

            // Records the tile so other code can find every tile that has a tribe widget; this
            // runs on each call that gets this far.
            tribeIDs.Add(iID);

            using (new UnityProfileScope("ClientUI.updateTribeWidget"))
            {
                Player pActivePlayer = mManager.activePlayer();

                // The tag is looked up by template name plus tile ID, unlike the improvement
                // widget, which is looked up by its widget ID string.
                UIAttributeTag tag = ui.GetUIAttributeTag("TribeWidget", iID);

                // Once revealed, a tile keeps an active widget even when no longer in sight.
                bool visibleHUD = visible || tile.isRevealed(eActiveTeam);
                tag.IsActive = visibleHUD;

                tag.SetVector3("Position", tile.getWorldPosition());

                // Color
                PlayerColorType eColor = Infos.teamColor(Infos.tribe(siteTribe).meTeamColor).maePlayerColors[0];
                // The colour comes from a chain of lookups: tribe, then its team colour, then the
                // first entry of that team colour's player colours, then that entry's asset colour
                // as hex. eColor is reused below to tint the develop countdown.
                tag.SetKey("Color2", Infos.color(Infos.playerColor(eColor).meAssetColor).mzHexValue);

                // Diplomacy
                if (Game.tribeAlly(siteTribe) == pActivePlayer)
                {
                    // An ally tribe of the active player gets the alliance icon and skips the
                    // diplomacy and opinion lookups entirely.
                    tag.SetTEXT("Diplomacy-Icon", TextManager, HelpText.buildAllianceLinkIconVariable(true));
                }
                else
                {
                    // For non-allies, the team's diplomacy state and the player's opinion of the
                    // tribe together pick the icon. When the state is NONE this call writes no
                    // icon at all.
                    DiplomacyType eDiplo = Game.getTribeDiplomacy(siteTribe, eActiveTeam);

                    OpinionTribeType eOpinion = pActivePlayer.calculateTribeOpinion(siteTribe);
                    // relation icon.
                    if (eDiplo != DiplomacyType.NONE)
                    {
                        tag.SetTEXT("Diplomacy-Icon", TextManager, HelpText.buildDiplomacyLinkIconVariable(eDiplo, eOpinion));
                    }
                }

                // The develop target is only looked up when the revealed improvement can develop
                // on this tile; otherwise it stays NONE and the develop countdown below is 0.
                ImprovementType eRevealedImprovementType = tile.getRevealedImprovement(eActiveTeam);
                ImprovementType eDevelopmentImprovementType = tile.canDevelopImprovement(eRevealedImprovementType) ? Game.getDevelopImprovement(eRevealedImprovementType) : ImprovementType.NONE;
                // A unit countdown of 0 means "no unit countdown", either because the team skips
                // it or because the tile reports 0.
                int iNextUnitTurns = tile.skipImprovementUnitTurns(eActiveTeam) ? 0 : tile.getImprovementUnitTurns();
                // Remaining develop turns are the improvement's total minus turns already accrued,
                // e.g. miDevelopTurns 10 with 7 accrued gives 3.
                int iNextDevelopTurns = eDevelopmentImprovementType != ImprovementType.NONE ? (Infos.improvement(eRevealedImprovementType).miDevelopTurns - tile.getImprovementDevelopTurns()) : 0;
                // The countdown row is shown only if at least one countdown is pending and the
                // tile is actually visible, not merely revealed.
                if ((iNextUnitTurns > 0 || iNextDevelopTurns > 0) && visible)
                {
                    // Shows whichever countdown is sooner. For example, unit 4 and develop 0 shows
                    // the unit, while unit 4 and develop 3 shows develop. A tie such as 3 and 3
                    // goes to develop because the comparison is strict.
                    if (iNextUnitTurns > 0 && (iNextUnitTurns < iNextDevelopTurns || iNextDevelopTurns == 0))
                    {
                        // The next-unit link carries only the turn count, while the develop link
                        // below also carries the tile ID.
                        WidgetDataScope unitScope = new WidgetDataScope("HELP_LINK", "HELP_NEXT_UNIT", iNextUnitTurns.ToStringCached());
                        tag.SetTEXT("ImprovementDevelopLabel", TextManager, HelpText.buildTurnsTextVariable(iNextUnitTurns, Game, false, true));
                        tag.SetKey("ImprovementDevelop-ItemType", unitScope.Type);
                        tag.SetKey("ImprovementDevelop-Data", unitScope.DataList);
                        // The unit countdown is always white; the develop countdown uses the tribe
                        // colour derived above.
                        tag.SetKey("ImprovementDevelop-Color", ColorManager.GetColorHex(Infos.Globals.COLOR_WHITE));
                    }
                    else
                    {
                        using (WidgetDataScope developScope = new WidgetDataScope("HELP_LINK", "HELP_NEXT_DEVELOP", tile.getID().ToStringCached(), iNextDevelopTurns.ToStringCached()))
                        {
                            tag.SetTEXT("ImprovementDevelopLabel", TextManager, HelpText.buildTurnsTextVariable(iNextDevelopTurns, Game, false, true));
                            tag.SetKey("ImprovementDevelop-ItemType", developScope.Type);
                            tag.SetKey("ImprovementDevelop-Data", developScope.DataList);
                            tag.SetKey("ImprovementDevelop-Color", Infos.color(Infos.playerColor(eColor).meAssetColor).mzHexValue);
                        }
                    }
                    // Turns the countdown row on. The else branch below switches it off so a stale
                    // countdown does not linger.
                    tag.SetBool("ImprovementDevelopActive", true);
                }
                else
                {
                    tag.SetBool("ImprovementDevelopActive", false);
                }

                tag.SetTEXT("Crest", TextManager, HelpText.buildTribeCrestLinkVariable(siteTribe, Game));
                tag.SetTEXT("Name", TextManager, HelpText.buildTribeLinkVariable(siteTribe, Game, false));

                // The widget's data string identifies the tribe and the tile.
                using (WidgetDataScope tribeScope = new WidgetDataScope("TRIBE_WIDGET", siteTribe.ToStringCached(), tile.getID().ToStringCached()))
                {
                    tag.SetKey("Data", tribeScope.DataList);

                    // Religion icons are gathered only when the tile has any religion; the active
                    // flag below hides the row otherwise.
                    bool bIsReligionTile = tile.hasReligion();

                    if (bIsReligionTile)
                    {
                        // The pooled StringBuilder is returned to the pool when the scope ends, so
                        // the text is read from it inside the block.
                        using (ReleasePool<StringBuilder>.AcquireScope religionSB = CollectionCache.GetStringBuilderScoped())
                        {
                            // Walks every religion type and appends one icon link per religion
                            // present on the tile into a single string, passing each religion's
                            // holy-city hex string.
                            for (ReligionType eReligion = 0; eReligion < Infos.religionsNum(); eReligion++)
                            {
                                if (tile.isReligion(eReligion))
                                {
                                    HelpText.buildReligionIconLink(religionSB.Value, eReligion, Game, pActivePlayer, getHolyCityHexString(eReligion));
                                }
                            }

                            tag.SetKey("Religion", religionSB.Value.ProfiledToString());
                        }
                    }

                    // Written on both paths, so a tile that loses all religions has its religion
                    // row switched off.
                    tag.SetBool("Religion-IsActive", bIsReligionTile);
                    
                    // VisibleAlpha is raised to 1 here only when the widget is shown; this method
                    // never lowers it.
                    if (visibleHUD)
                    {
                        tag.SetKey("VisibleAlpha", 1f.ToStringCached());
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the improvement widget ID once per tile and caches it, e.g. tile 42 maps to
        /// "ImprovementWidget42". Entries are never removed here, so the same string is reused
        /// after a widget is torn down and rebuilt.
        /// </summary>
        protected virtual string getImprovementWidgetID(int tileID)
        {
            if (!improvementWidgetIDs.ContainsKey(tileID))
                improvementWidgetIDs[tileID] = "ImprovementWidget" + tileID.ToStringCached();

            return improvementWidgetIDs[tileID];
        }

        /// <summary>
        /// Refreshes a tile's build-progress widget. It does nothing for a null tile, a tile with
        /// no unfinished improvement, or a pillaged tile.
        /// </summary>
        public virtual void updateImprovementWidget(Tile tile)
        {
            if ((tile == null) || !tile.hasImprovementUnfinished() || tile.isPillaged())
                return;

            int iID = tile.getID();

            string widgetId = getImprovementWidgetID(iID);

            // Create widget UI if we can
            if (!ui.TemplateObjectExists(widgetId))
                ui.CreateTemplateObject("ImprovementWidget", widgetId, new Dictionary<string, string> { { "$", iID.ToStringCached() } });

            // Registers the tile so cleanupImprovementWidgets can later remove the widget when
            // construction ends or the tile drops out of sight.
            unfinishedImprovementIDs.Add(iID);

            using (new UnityProfileScope("ClientUI.updateImprovementWidget"))
            {
                UIAttributeTag tag = ui.GetUIAttributeTag(getImprovementWidgetID(iID));

                Vector3 worldPosition = tile.getWorldPosition();

                // Unlike the tribe widget, this one is active only while the tile is currently
                // visible or the whole map is shown; revealed-but-fogged tiles hide it.
                bool visible = tile.isVisible(mManager.getActiveTeam()) || Game.manager().Renderer.isShowAllMap();
                tag.IsActive = visible;

                if (visible)
                {
                    // Guarding on a positive build-turn count keeps the unit-progress division
                    // below from dividing by zero; with 0 turns no bar or label is written.
                    int iBuildTurns = tile.getImprovementBuildTurnsOriginal();

                    if (iBuildTurns > 0)
                    {
                        float buildProgress = tile.getConstructionProgress();
                        // The float cast avoids integer division. For example, 2 units improving
                        // over 4 build turns gives 0.5, where plain ints would give 0.
                        float fUnitProgress = (float)tile.countUnitsImproving(null) / iBuildTurns; 

                        // progress bar
                        PlayerColorType eColor = tile.owner()?.getPrimaryPlayerColor(mManager.activePlayer()) ?? PlayerColorType.NONE;
                        // An unowned tile, or an owner with no primary colour for the active
                        // player, falls back to the undefined colour.
                        ColorType eTextColor = eColor != PlayerColorType.NONE ? Infos.playerColor(eColor).meTextColor : Infos.Globals.COLOR_UNDEFINED;

                        Color primaryFillColor = ColorManager.GetColor(eTextColor);
                        // The secondary fill is the owner colour blended halfway to black, so the
                        // unit-progress bar is a darker shade of the build bar.
                        Color overlayColor = Color.Lerp(primaryFillColor, Color.black, 0.5f);

                        // Both fill amounts are sent as one comma-separated pair formatted
                        // culture-invariant with up to two decimals, so the separator cannot be
                        // confused with the list comma in locales that use a decimal comma.
                        tag.SetTEXT("ProgressFillAmounts", TextManager, HelpText.buildCommaData(buildProgress.TEXTVAR(0, 2, NumberFormatOptions.CULTURE_INVARIANT), fUnitProgress.TEXTVAR(0, 2, NumberFormatOptions.CULTURE_INVARIANT)));
                        tag.SetTEXT("ProgressFillColors", TextManager, HelpText.buildCommaData(ColorManager.GetColorHex(eTextColor).TEXTVAR(), IxretecColorUtility.ToHtmlStringRGB(overlayColor).TEXTVAR()));

                        // The label is the build icon followed by the remaining turns computed
                        // from the units currently working the tile.
                        tag.Label = HelpText.concatenate(spriteRepo.GetInlineIconVariable(HUDIconTypes.BUILD), HelpText.buildTurnsTextVariable(tile.calculateUnitImprovementBuildTurns(), Game, false, true)).ToString(TextManager);                }
                }

                // The position is updated even when the widget is inactive, so it is already
                // placed correctly when it becomes visible.
                tag.SetVector3("WorldPosition", worldPosition);
            }
        }

        /// <summary>
        /// Removes progress widgets whose tile is no longer visible to the active team, has no
        /// improvement, or has zero build turns left. IDs are collected into a pooled list first
        /// because removing from unfinishedImprovementIDs while enumerating it would invalidate the
        /// enumeration.
        /// </summary>
        protected virtual void cleanupImprovementWidgets()
        {
            using (ReleasePool<List<int>>.AcquireScope _killIDs = CollectionCache.GetListScoped<int>())
            {
                List<int> killIDs = _killIDs.Value;

                foreach (int iTileID in unfinishedImprovementIDs)
                {
                    Tile tile = Game.tile(iTileID);

                    if (!tile.isVisible(mManager.getActiveTeam()) || (Game.tile(iTileID).getImprovement() == ImprovementType.NONE) || Game.tile(iTileID).getImprovementBuildTurnsLeft() == 0)
                        killIDs.Add(iTileID);
                }

                foreach (int iTileID in killIDs)
                {
                    // Only the template object and the tracking entry go away; the cached ID
                    // string in improvementWidgetIDs stays.
                    ui.RemoveTemplateObject(getImprovementWidgetID(iTileID));
                    unfinishedImprovementIDs.Remove(iTileID);
                }
            }
        }

        public virtual TileWidgetModeType getTileWidgetMode()
        {
            return mTileWidgetMode;
        }

        /// <summary>
        /// Changes the tile-widget mode and its improvement, marking TILE_WIDGETS dirty only when
        /// either value actually changes. Repeated calls with the same arguments cause no rebuild.
        /// </summary>
        public virtual void SetTileWidgetMode(TileWidgetModeType eMode, ImprovementType eImprovement = ImprovementType.NONE)
        {
            if (eMode != mTileWidgetMode || eImprovement != mTileWidgetImprovement)
            {
                mTileWidgetMode = eMode;
                mTileWidgetImprovement = eImprovement;
                makeDirty(DirtyType.TILE_WIDGETS);
            }
        }

        /// <summary>
        /// Fills one row as a resource: its icon on the left, its name, and a help link carrying
        /// the resource type string and tile ID.
        /// </summary>
        protected virtual void buildTileTextResource(UIAttributeTag tag, ResourceType eResource, Tile pTile)
        {
            // Resource Icon
            InfoResource infoResource = Infos.resource(eResource);
            tag.SetKey("LeftIcon", infoResource.mzIconName);

            // Label
            tag.SetKey("Label", TEXT(infoResource.mName));

            // Type
            using (WidgetDataScope scope = new WidgetDataScope("HELP_LINK", "HELP_RESOURCE", infoResource.SafeTypeString(), pTile.getID().ToStringCached()))
            {
                tag.ItemType = scope.Type;
                tag.DataSB = scope.DataList;
            }

            // Left/Right Icon
            tag.SetBool("LeftIcon-IsActive", true);
            // The flag is set true for resource, improvement, specialist and promotion rows, and
            // false for plain yield rows.
            tag.SetBool("RightIcon-IsActive", false);
            tag.SetBool("IsUnitPromotionsOrTitle", true);

            tag.IsVisible = true;
        }

        /// <summary>
        /// Fills one row as an improvement with both icons off. buildTileText may switch the left
        /// icon back on to show a matching resource.
        /// </summary>
        protected virtual void buildTileTextImprovement(UIAttributeTag tag, ImprovementType eImprovement, Tile pTile)
        {
            // ImprovementIcon Icon
            InfoImprovement infoImprovement = Infos.improvement(eImprovement);
            tag.SetKey("Label", TEXT(infoImprovement.mName));

            // Type
            using (WidgetDataScope scope = new WidgetDataScope("HELP_LINK", "HELP_IMPROVEMENT", infoImprovement.SafeTypeString(), pTile.getID().ToStringCached()))
            {
                tag.ItemType = scope.Type;
                tag.DataSB = scope.DataList;
            }

            // Left/Right Icon
            tag.SetBool("LeftIcon-IsActive", false);
            tag.SetBool("RightIcon-IsActive", false);
            tag.SetBool("IsUnitPromotionsOrTitle", true);

            tag.IsVisible = true;
        }

        /// <summary>
        /// Fills one row as a yield amount with the yield icon on the right and no help link
        /// ("NONE").
        /// </summary>
        protected virtual void buildTileTextYield(UIAttributeTag tag, YieldType eYield, int iOutput)
        {
            // Use text here as it will get colors from idleText or goldText
            InfoYield infoYield = Infos.yield(eYield);

            tag.SetTEXT("Label", TextManager, HelpText.buildYieldTextVariable(iOutput, true, false, 10));
            // A yield that adds into another yield shows the target's icon, so merged amounts read
            // as the parent yield.
            tag.SetKey("RightIcon", infoYield.meAddToYield == YieldType.NONE ? infoYield.mzIconName: Infos.yield(infoYield.meAddToYield).mzIconName);
            tag.ItemType = "NONE";

            tag.SetBool("LeftIcon-IsActive", false);
            tag.SetBool("RightIcon-IsActive", true);
            tag.SetBool("IsUnitPromotionsOrTitle", false);

            tag.IsVisible = true;
        }

        // Returns yield count, acts as a rough gauge for "Is there something to render"
        protected virtual int buildTileText(UIAttributeTag tileTag, Tile pTile,
            ImprovementType eTileImprovement = ImprovementType.NONE,
            bool bSpecialist = false, bool bResourcesImprovements = false,
            bool bYields = false, bool bAdjacent = false,
            bool bPromotions = false)
        {
            // Rows are "-Yield" sub-tags indexed by yieldCount in the order they are added. The
            // adjacent branch excludes the resource, specialist and yield rows, while promotion
            // rows can follow either branch.
            Player pPlayer = Game.manager().activePlayer();

            int yieldCount = 0;

            // Stays DEFAULT unless a harvested resource sets STATUS or a visible unit sets
            // PROMOTIONS; promotions are decided last, so they win.
            string overlayType = "DEFAULT";

            if (bAdjacent)
            {
                // Adjacency rows appear only on the player's own tiles that have a finished
                // improvement inside city territory.
                if (pTile.getTeam() == pPlayer.getTeam())
                {
                    if (eTileImprovement != ImprovementType.NONE && pTile.hasImprovementFinished() && pTile.hasCityTerritory())
                    {
                        ImprovementClassType eClass = Infos.improvement(eTileImprovement).meClass;

                        bool needAdjacentHeader = true;
                        for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
                        {
                            // Only base yields get rows. Any yield whose meAddToYield points here
                            // is summed into it by the inner loop: if B adds to A, the A row shows
                            // A+B and B has no row.
                            if (Infos.yield(eYield).meAddToYield == YieldType.NONE)
                            {
                                // Adjacency is computed for the team of the owning city's
                                // territory, which can differ from the tile's own team.
                                int yield = Game.tileYieldModifiedAdjacent(eTileImprovement, eYield, pTile, pTile.cityTerritory().getTeam());

                                for (YieldType eYield2 = 0; eYield2 < Infos.yieldsNum(); eYield2++)
                                {
                                    if (Infos.yield(eYield2).meAddToYield == eYield)
                                    {
                                        yield += Game.tileYieldModifiedAdjacent(eTileImprovement, eYield2, pTile, pTile.cityTerritory().getTeam());
                                    }
                                }

                                // Any nonzero total, including a negative one, earns a row.
                                if (yield != 0)
                                {
                                    // The "adjacent" header takes its own row index and is added
                                    // once, just before the first nonzero yield, so no header
                                    // appears when every total is 0.
                                    if (needAdjacentHeader)
                                    {
                                        UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);
                                        tag.SetKey("Label", TextManager.TEXT("TEXT_HELPTEXT_ADJACENT"));
                                        tag.SetBool("LeftIcon-IsActive", false);
                                        tag.SetBool("RightIcon-IsActive", false);
                                        tag.SetBool("IsUnitPromotionsOrTitle", false);
                                        tag.IsVisible = true;
                                        yieldCount++;
                                        needAdjacentHeader = false;
                                    }

                                    UIAttributeTag tagYield = tileTag.GetSubTag("-Yield", yieldCount);
                                    buildTileTextYield(tagYield, eYield, yield);
                                    yieldCount++;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (bResourcesImprovements)
                {
                    // A finished improvement of the player's team takes precedence over a bare
                    // resource row. The resource then appears only as the improvement's left icon,
                    // and only if the improvement is valid for it.
                    if (pTile.getTeam() == pPlayer.getTeam() && pTile.hasImprovementFinished())
                    {
                        UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);
                        buildTileTextImprovement(tag, pTile.getImprovementFinished(), pTile);

                        if (pTile.hasResource() && Infos.Helpers.isImprovementResourceValid(pTile.getImprovementFinished(), pTile.getResource()))
                        {
                            tag.SetKey("LeftIcon", Infos.resource(pTile.getResource()).mzIconName);
                            tag.SetBool("LeftIcon-IsActive", true);
                        }
                        else
                        {
                            tag.SetBool("LeftIcon-IsActive", false);
                        }

                        tag.SetBool("RightIcon-IsActive", false);

                        yieldCount++;
                    }
                    else if (pTile.hasResource())
                    {
                        UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);
                        buildTileTextResource(tag, pTile.getResource(), pTile);
                        yieldCount++;

                        if (pTile.canHarvestTile(true))
                        {
                            for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
                            {
                                // Only positive harvest amounts produce rows.
                                int iHarvest = pPlayer.getYieldHarvest(pTile, eYield, null, 0);

                                if (iHarvest > 0)
                                {
                                    UIAttributeTag tagYield = tileTag.GetSubTag("-Yield", yieldCount);

                                    tagYield.SetKey("LeftIcon", spriteRepo.GetSpriteName(HUDIconTypes.HARVEST));
                                    tagYield.SetTEXT("Label", TextManager, HelpText.buildYieldTextVariable(iHarvest, true, false, 0));
                                    tagYield.SetKey("RightIcon", Infos.yield(eYield).mzIconName);

                                    tagYield.SetBool("LeftIcon-IsActive", true);
                                    tagYield.SetBool("RightIcon-IsActive", true);
                                    tagYield.SetBool("IsUnitPromotionsOrTitle", false);

                                    tagYield.IsVisible = true;

                                    yieldCount++;
                                }
                            }

                            // A harvested tile switches the overlay to STATUS; promotions, if
                            // shown, override this later.
                            if (pTile.isHarvested())
                                overlayType = "STATUS";
                        }
                    }
                }

                // A specialist row needs the player's team, the specialist flag and an actual
                // specialist on the tile.
                if (pTile.getTeam() == pPlayer.getTeam() & bSpecialist && pTile.hasSpecialist())
                {
                    UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);

                    // Label
                    tag.SetKey("Label", TEXT(Infos.specialist(pTile.getSpecialist()).meName));

                    // Type
                    using (WidgetDataScope scope = new WidgetDataScope("HELP_LINK", "HELP_SPECIALIST", pTile.getSpecialist().ToStringCached(), pTile.getID().ToStringCached()))
                    {
                        tag.ItemType = scope.Type;
                        tag.DataSB = scope.DataList;
                    }

                    // Left/Right Icon
                    tag.SetBool("LeftIcon-IsActive", false);
                    tag.SetBool("RightIcon-IsActive", false);
                    tag.SetBool("IsUnitPromotionsOrTitle", true);

                    tag.IsVisible = true;

                    yieldCount++;
                }

                // Yield rows appear only when tile info is visible to the player's team.
                if (bYields && pTile.isInfoVisible(pPlayer.getTeam(), mManager))
                {
                    for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
                    {
                        if (Infos.yield(eYield).meAddToYield == YieldType.NONE)
                        {
                            // The amount is computed for the passed-in improvement and the tile's
                            // current specialist, then merged with yields that add into it, as in
                            // the adjacency loop.
                            int yield = Game.tileYieldOutputModified(eTileImprovement, pTile.getSpecialist(), eYield, pTile);

                            for (YieldType eYield2 = 0; eYield2 < Infos.yieldsNum(); eYield2++)
                            {
                                if (Infos.yield(eYield2).meAddToYield == eYield)
                                {
                                    yield += Game.tileYieldOutputModified(eTileImprovement, pTile.getSpecialist(), eYield2, pTile);
                                }
                            }

                            // Yields flagged as warnings show for any nonzero value, so negatives
                            // appear; others show only when positive.
                            if (Infos.yield(eYield).mbWarning ? yield != 0 : yield > 0)
                            {
                                UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);
                                buildTileTextYield(tag, eYield, yield);
                                yieldCount++;
                            }
                        }
                    }

                    if (pTile.hasImprovementFinished())
                    {
                        if (pTile.hasResource())
                        {
                            SpecialistClassType eSpecialistClass = pTile.getSpecialistClass();
                            if (eSpecialistClass != SpecialistClassType.NONE)
                            {
                                // The specialist class maps each resource, indexed by its integer
                                // value, to a city effect. A luxury effect adds one extra row that
                                // links to the resource.
                                EffectCityType eResourceCityEffect = Infos.specialistClass(eSpecialistClass).maeResourceCityEffect[(int)pTile.getResource()];
                                if (eResourceCityEffect != EffectCityType.NONE)
                                {
                                    if (Infos.effectCity(eResourceCityEffect).mbLuxury)
                                    {
                                        UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);

                                        // Right Icon
                                        tag.SetKey("RightIcon", Infos.resource(pTile.getResource()).mzIconName);

                                        // Label
                                        tag.SetTEXT("Label", TextManager, TEXTVAR_TYPE("TEXT_HELPTEXT_LINK_LUXURY"));

                                        // Type
                                        using (WidgetDataScope scope = new WidgetDataScope("HELP_LINK", "HELP_RESOURCE", Infos.resource(pTile.getResource()).SafeTypeString(), pTile.getID().ToStringCached()))
                                        {
                                            tag.ItemType = scope.Type;
                                            tag.DataSB = scope.DataList;
                                        }

                                        // Left/Right Icon
                                        tag.SetBool("LeftIcon-IsActive", false);
                                        tag.SetBool("RightIcon-IsActive", true);
                                        tag.SetBool("IsUnitPromotionsOrTitle", false);

                                        tag.IsVisible = true;

                                        yieldCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Promotion rows are built for the top unit the player can see, with the selected unit
            // passed in for that choice. With no such unit, neither the rows nor the PROMOTIONS
            // overlay are set.
            if (bPromotions)
            {
                Unit pUnit = pTile.topUnitVisible(pPlayer.getTeam(), mManager.Renderer.isShowAllMap(), mManager.Selection.getSelectedUnit());
                if (pUnit != null)
                { 
                    // One row is added per effect class the unit has, before any unclassed
                    // effects.
                    for (EffectUnitClassType eClass = 0; eClass < Infos.effectUnitClassesNum(); eClass++)
                    {
                        if (pUnit.hasEffectUnitClass(eClass))
                        {
                            UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);

                            // Label
                            tag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitClassLinkVariable(eClass, pUnit));

                            // Icon
                            EffectUnitType eExampleEffectUnit = EffectUnitType.NONE;
                            EffectUnitType[] effectUnits = pUnit.getEffectUnits();
                            // Picks the unit's effect in this class with the highest miClassNum as
                            // the row's icon; the first match is taken when nothing is chosen yet.
                            foreach(EffectUnitType effectUnit in effectUnits)
                            {
                                InfoEffectUnit infoEffectUnit = Infos.effectUnit(effectUnit);
                                if (infoEffectUnit.meClass == eClass)
                                    if (eExampleEffectUnit == EffectUnitType.NONE || infoEffectUnit.miClassNum > Infos.effectUnit(eExampleEffectUnit).miClassNum)
                                        eExampleEffectUnit = effectUnit;
                            }

                            // Type
                            using (WidgetDataScope scope = new WidgetDataScope("HELP_LINK", "HELP_EFFECT_UNIT_CLASS", eClass.ToStringCached(), pUnit.getID().ToStringCached()))
                            {
                                tag.ItemType = scope.Type;
                                tag.DataSB = scope.DataList;
                            }

                            // Left/Right Icon
                            if (eExampleEffectUnit != EffectUnitType.NONE && !Infos.effectUnit(eExampleEffectUnit).mbSkipIcon)
                            {
                                tag.SetKey("LeftIcon", Infos.effectUnit(eExampleEffectUnit).mzIconName);
                                tag.SetBool("LeftIcon-IsActive", true);
                            }
                            else
                            {
                                tag.SetBool("LeftIcon-IsActive", false);
                            }

                            tag.SetBool("RightIcon-IsActive", false);
                            tag.SetBool("IsUnitPromotionsOrTitle", true);

                            tag.IsVisible = true;

                            yieldCount++;
                        }
                    }

                    // Effect Unit that are not classed show up after the above class loop so that they appear below the class section within the widget
                    for (int pass = 0; pass < 2; pass++)
                    {
                        EffectUnitType[] effectUnits = pUnit.getEffectUnits();
                        foreach (EffectUnitType effectUnit in effectUnits)
                        {
                            if (Infos.effectUnit(effectUnit).meClass == EffectUnitClassType.NONE)
                            {
                                bool bGeneral = pUnit.isGeneralEffectUnit(effectUnit);

                                if (pass == 0)
                                {
                                    if (!bGeneral)
                                    {
                                        // Find promotion for effect unit
                                        foreach (InfoPromotion infoPro in Infos.promotions())
                                        {
                                            // Only the first promotion granting the effect makes a
                                            // row; the break keeps one row per effect, and an
                                            // effect with no matching promotion gets no row.
                                            if (infoPro.meEffectUnit == effectUnit)
                                            {
                                                UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);

                                                // Label
                                                tag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effectUnit, pUnit));

                                                // Type
                                                using (WidgetDataScope scope = new WidgetDataScope("HELP_LINK", "HELP_EFFECT_UNIT", effectUnit.ToStringCached(), pUnit.getID().ToStringCached()))
                                                {
                                                    tag.ItemType = scope.Type;
                                                    tag.DataSB = scope.DataList;
                                                }

                                                // Icon
                                                if (!Infos.effectUnit(effectUnit).mbSkipIcon)
                                                {
                                                    tag.SetKey("LeftIcon", Infos.effectUnit(effectUnit).mzIconName);
                                                    tag.SetBool("LeftIcon-IsActive", true);
                                                }
                                                else
                                                {
                                                    tag.SetBool("LeftIcon-IsActive", false);
                                                }

                                                // Left/Right Icon
                                                tag.SetBool("RightIcon-IsActive", false);
                                                tag.SetBool("IsUnitPromotionsOrTitle", true);

                                                tag.IsVisible = true;

                                                yieldCount++;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (bGeneral)
                                    {
                                        // Find trait for effect unit
                                        foreach (TraitType traitType in pUnit.general().getTraits())
                                        {
                                            // A leader effect matches only when the general is a
                                            // leader, while a general effect matches either way;
                                            // the first matching trait supplies the row.
                                            if ((pUnit.general().isLeader() && Infos.trait(traitType).meLeaderEffectUnit == effectUnit) ||
                                                (Infos.trait(traitType).meGeneralEffectUnit == effectUnit))
                                            {
                                                UIAttributeTag tag = tileTag.GetSubTag("-Yield", yieldCount);

                                                // Label
                                                tag.SetKey("Label", TEXT(Infos.trait(traitType).meName));

                                                // Type
                                                using (WidgetDataScope scope = new WidgetDataScope("HELP_LINK", "HELP_EFFECT_UNIT", effectUnit.ToStringCached(), pUnit.getID().ToStringCached()))
                                                {
                                                    tag.ItemType = scope.Type;
                                                    tag.DataSB = scope.DataList;
                                                }

                                                // Icon
                                                if (!string.IsNullOrEmpty(Infos.trait(traitType).mzIconName))
                                                    tag.SetKey("LeftIcon", Infos.trait(traitType).mzIconName);
                                                else
                                                    tag.SetKey("LeftIcon", Infos.effectUnit(effectUnit).mzIconName);
                                                tag.SetBool("LeftIcon-IsActive", true);

                                                // Left/Right Icon
                                                tag.SetBool("RightIcon-IsActive", false);
                                                tag.SetBool("IsUnitPromotionsOrTitle", true);

                                                tag.IsVisible = true;

                                                yieldCount++;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Set whenever a unit was found, even if it produced no rows.
                    overlayType = "PROMOTIONS";
                }
            }

            tileTag.SetKey("OverlayType", overlayType);

            // Check for Max yield handler
            int maxYieldRowsToShow;
            // The map keeps the most rows ever shown for this tile. For example, if it holds 5 and
            // this build made 3, rows 3 and 4 are hidden and the stored value stays 5. A first
            // build stores its own count.
            if (tileWidgetOverlayMaxYields.TryGetValue(pTile.getID(), out maxYieldRowsToShow))
            {
                maxYieldRowsToShow = Math.Max(yieldCount, maxYieldRowsToShow);
                tileWidgetOverlayMaxYields[pTile.getID()] = maxYieldRowsToShow;

                // Ensure widgets are disabled if we're no longer showing them! 
                for (int i = yieldCount; i < maxYieldRowsToShow; i++)
                {
                    tileTag.GetSubTag("-Yield", i).IsVisible = false;
                }
            }
            else
            {
                tileWidgetOverlayMaxYields.Add(pTile.getID(), yieldCount);
                maxYieldRowsToShow = yieldCount;
            }

            // Tells UI how many Yield Widgets we  are displaying
            tileTag.SetInt("NumYields", maxYieldRowsToShow);

            // The return value is the number of rows written this time, not the stored maximum.
            return yieldCount;
        }
    }
}
