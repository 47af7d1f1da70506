/*
 * Builds the UI attribute data for the city list, the agent city list, the idle-cycle buttons and
 * the selected city's build queue with its hurry buttons. updateCityListPanel gathers the active
 * player's city IDs, sets up the yield columns once, sorts the IDs by the chosen column and writes
 * one row tag per city; when own cities are not shown it also calls updateAgentCityList.
 * updateIdleButtons walks IdleCyclePriority and sends each slot to a per-state updater; each
 * updater passes its count through updateIdleButton and reports whether its state is the current
 * idle turn state. updateQueuePanel refreshes the hurry buttons and then draws up to five queue
 * entries through updateActiveBuildDisplay and updateActiveCityBuildInfo. It compares them with
 * lastSelectedCityID and lastSelectedCityQueue, a snapshot kept from its previous call.
 */
#region

using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using Source.UI;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using UnityEngine;

#endregion

namespace WelmeZa.ClientCore
{
    public partial class ClientUI : TextHelper, IUIEventListener
    {
        /// <summary>
        /// Rebuilds the city list from scratch on every call; the list and string builder come from
        /// CollectionCache scopes and go back to the pool when the using block ends.
        /// </summary>
        protected virtual void updateCityListPanel()
        {
            using var profileScope = new UnityProfileScope("ClientUI.updateCityListPanel");
            var activePlayer = mManager.activePlayer();
            using (var stringBuilderScope = CollectionCache.GetStringBuilderScoped())
            using (CollectionCache.GetListScoped(out List<int> cityIDs))
            {
                StringBuilder sb = stringBuilderScope.Value;
                // IDs are gathered in the player's own city order, and that order stays in place
                // when currentCityListSort matches none of the switch cases.
                for (int cityNum = 0; cityNum < activePlayer.getNumCities(); cityNum++)
                {
                    cityIDs.Add(activePlayer.cityAt(cityNum).getID());
                }

                // One-time setup: the yield column tags and the governor and family flags are
                // written on the first call only, and later calls skip this block because
                // isCityListInitialized stays true.
                if (!isCityListInitialized)
                {
                    for (YieldType yield = 0; yield < Infos.yieldsNum(); yield++)
                    {
                        UIAttributeTag yieldTag = ui.GetUIAttributeTag("CityList-Yield", (int)yield);
                        // Each yield column's Data holds the YIELD sort type and that yield's
                        // index as comma data, so the column tag names the yield it stands for.
                        yieldTag.SetTEXT("Data", TextManager, HelpText.buildCommaData(((int)CityListSortType.YIELD).TEXTVAR(), ((int)yield).TEXTVAR()), "-");
                        yieldTag.SetKey("Icon", Infos.yield(yield).mzIconName, "-");
                        // The maintenance yield gets no column; its tag is set inactive.
                        if (yield == Infos.Globals.MAINTENANCE_YIELD)
                        {
                            yieldTag.IsActive = false;
                        }
                    }

                    ui.SetUIAttribute<bool>("CityList-GovernorActive", Game.isCharacters());
                    ui.SetUIAttribute<bool>("CityList-FamilyActive", Game.isCharacters());
                    isCityListInitialized = true;
                }

                // List<T>.Sort is not stable, so cities with equal keys, for example two cities at
                // the same discontent level, may come out in either order from one refresh to the
                // next.
                switch (currentCityListSort)
                {
                    case CityListSortType.YIELD:
                        // The yield, discontent, culture and family sorts compare y against x,
                        // giving descending order with the largest value first; the others follow
                        // the ascending toggle.
                        cityIDs.Sort((x, y) =>
                            Game.city(y).calculateNetYields(YieldFlags.ALL_CITIES_SORT).calculateTotal().CompareTo(
                                Game.city(x).calculateNetYields(YieldFlags.ALL_CITIES_SORT).calculateTotal()));
                        break;
                    case CityListSortType.DISCONTENT_LEVEL:
                        cityIDs.Sort((x, y) => Game.city(y).getDiscontentLevel().CompareTo(Game.city(x).getDiscontentLevel()));
                        break;
                    case CityListSortType.CULTURE_LEVEL:
                        cityIDs.Sort((x, y) => Game.city(y).getLevel().CompareTo(Game.city(x).getLevel()));
                        break;
                    case CityListSortType.FAMILY:
                        cityIDs.Sort((x, y) => Game.city(y).getNumFamilies().CompareTo(Game.city(x).getNumFamilies()));
                        break;
                    case CityListSortType.PRODUCTION:
                        cityIDs.Sort(SortCitiesByProduction);
                        break;
                    case CityListSortType.RELIGION:
                        cityIDs.Sort(SortCitiesByReligion);
                        break;
                    case CityListSortType.GOVERNOR:
                        cityIDs.Sort(SortCitiesByGovernor);
                        break;
                    case CityListSortType.POPULATION:
                        cityIDs.Sort(SortCitiesByPopulation);
                        break;
                }

                // Row tags are keyed by position, not by city. Row i gets the city at sorted
                // position i, and OddRow is true for even i, so rows 0, 2, 4 are marked true and
                // rows 1, 3 false.
                for (int i = 0; i < cityIDs.Count; i++)
                {
                    UIAttributeTag tag = ui.GetUIAttributeTag("CityListCity", StringCache.ToStringCached(i));
                    City city = Game.city(cityIDs[i]);
                    tag.SetInt("ID", cityIDs[i]);
                    tag.SetKey("OddRow", StringCache.ToStringCached(i % 2 == 0));
                    tag.SetInt("SelectionState", city.getID());
                }

                // The row count is written after the rows. Rows left over from a longer earlier
                // list are not cleared here, so this count is what limits the list.
                ui.SetUIAttribute<int>("CityList-NumCities", cityIDs.Count);
                // The cities tab is active only when the player owns at least one city.
                ui.SetUIAttribute<bool>("CityList-Tab-IsActive", cityIDs.Count > 0);
            }

            // The agent list is refreshed only while the panel shows agent cities instead of the
            // player's own cities.
            if (!isShowOwnCities)
            {
                updateAgentCityList();
            }

            // When the CITIES tab is current, exactly one of these two panels is visible, picked
            // by isShowOwnCities; on any other tab both are hidden.
            ui.SetUIAttribute<bool>("TabPanel-Cities-IsVisible", mCurrentTabPanel == TabPanelState.CITIES && isShowOwnCities);
            ui.SetUIAttribute<bool>("TabPanel-Agents-IsVisible", mCurrentTabPanel == TabPanelState.CITIES && !isShowOwnCities);
        }

        /// <summary>
        /// Scans every city in the game, not only the active player's, and keeps those where the
        /// active player counts as an agent player. It sorts only for the YIELD and PRODUCTION
        /// agent sorts and otherwise keeps the order of Game.getCities().
        /// </summary>
        protected virtual void updateAgentCityList()
        {
            // numCities rises in step with i, so it equals the row index and, after the loop, the
            // number of rows.
            int numCities = 0;
            Player activePlayer = mManager.activePlayer();
            using var _ = CollectionCache.GetListScoped(out List<int> availableCityIDs);
            ReadOnlyList<City> cities = Game.getCities();
            foreach (City city in cities)
            {
                if (city.isAgentPlayer(activePlayer.getPlayer()))
                {
                    availableCityIDs.Add(city.getID());
                }
            }

            switch (currentAgentListSort)
            {
                case CityListSortType.YIELD:
                    availableCityIDs.Sort(SortAgentsByYield);
                    break;
                case CityListSortType.PRODUCTION:
                    availableCityIDs.Sort(SortAgentsByProduction);
                    break;
            }

            for (int i = 0; i < availableCityIDs.Count; i++)
            {
                City city = Game.city(availableCityIDs[i]);
                UIAttributeTag tag = ui.GetUIAttributeTag("AgentListCity", StringCache.ToStringCached(numCities));
                tag.SetInt("ID", availableCityIDs[i]);
                // Agent-State goes on the per-city "City" tag keyed by city ID, not on the row
                // tag. It is MISSION when the player's agent character there has a mission,
                // CHARACTER when an agent is present without one, AVAILABLE when one could be
                // made, and NONE otherwise.
                ui.GetUIAttributeTag("City", availableCityIDs[i])
                    .SetKey("Agent-State",
                        city.hasAgentCharacter(activePlayer.getPlayer())
                            ? (activePlayer.getCharacterMission(city.agentCharacter(activePlayer.getPlayer())) != null ? "MISSION" : "CHARACTER")
                            : city.canMakeAgentCharacter(null, activePlayer, false) ? "AVAILABLE" : "NONE");

                numCities++;
            }

            ui.SetUIAttribute<int>("AgentList-NumCities", numCities);
            ui.SetUIAttribute<bool>("AgentList-Tab-IsActive", numCities > 0);
        }

        /// <summary>
        /// Enabled when there is at least one idle civilian unit, or while Shift and Control are
        /// both held. With the keys held the button stays pressable even at zero, matching the
        /// Control-based batch actions in cycleIdleUnits. The return value tells updateIdleButtons
        /// whether this slot is current.
        /// </summary>
        protected virtual bool updateBuildUnitIdleButton(int iButton)
        {
            int numIdle = countIdleUnits(UnitCycleGroupType.CIVILIAN);
            bool isEnabled = numIdle > 0 ||
                             (Interfaces.Input.isShiftDown() && Interfaces.Input.isControlDown());
            bool isCurrent = mManager.Selection.getCurrentIdleTurnState() == IdleTurnState.UNIT_CIVILIAN;
            updateIdleButton(iButton, isEnabled, numIdle, "Cycle_Workers", "CYCLE_IDLE_BUILD", isCurrent);
            return isCurrent;
        }

        /// <summary>
        /// Same pattern as the civilian button, counting units in the MILITARY cycle group against
        /// the UNIT_MILITARY idle state.
        /// </summary>
        protected virtual bool updateMilitaryUnitIdleButton(int iButton)
        {
            int numIdle = countIdleUnits(UnitCycleGroupType.MILITARY);
            bool isEnabled = numIdle > 0 ||
                             (Interfaces.Input.isShiftDown() && Interfaces.Input.isControlDown());
            bool isCurrent = mManager.Selection.getCurrentIdleTurnState() == IdleTurnState.UNIT_MILITARY;
            updateIdleButton(iButton, isEnabled, numIdle, "Cycle_Military", "CYCLE_IDLE_MILITARY", isCurrent);
            return isCurrent;
        }

        /// <summary>
        /// Same pattern again for the EXPLORATION cycle group and the UNIT_EXPLORATION state.
        /// </summary>
        protected virtual bool updateExplorationUnitIdleButton(int iButton)
        {
            int numIdle = countIdleUnits(UnitCycleGroupType.EXPLORATION);
            bool isEnabled = numIdle > 0 ||
                             (Interfaces.Input.isShiftDown() && Interfaces.Input.isControlDown());
            bool isCurrent = mManager.Selection.getCurrentIdleTurnState() == IdleTurnState.UNIT_EXPLORATION;
            updateIdleButton(iButton, isEnabled, numIdle, "Cycle_Naval", "CYCLE_IDLE_EXPLORATION", isCurrent);
            return isCurrent;
        }

        /// <summary>
        /// Idle cities are counted through the active player's own city list. Unlike the unit
        /// buttons, there is no Shift+Control override, so the button is enabled only when at least
        /// one city is idle.
        /// </summary>
        protected virtual bool updateCityIdleButton(int iButton)
        {
            Player activePlayer = Game.manager().activePlayer();
            using var _ = CollectionCache.GetListScoped(out List<int> idleCityIDs);
            for (int i = 0; i < activePlayer.getNumCities(); i++)
            {
                City city = activePlayer.cityAt(i);
                if (city.isIdle())
                {
                    idleCityIDs.Add(city.getID());
                }
            }

            bool isCurrent = mManager.Selection.getCurrentIdleTurnState() == IdleTurnState.CITY;
            updateIdleButton(iButton, idleCityIDs.Count > 0, idleCityIDs.Count, "Cycle_Cities", "CYCLE_IDLE_CITIES", isCurrent);
            return isCurrent;
        }

        /// <summary>
        /// The decisions button is enabled only while the active player has pending decisions, and
        /// the count shown is that number.
        /// </summary>
        protected virtual bool updateDecisionsIdleButton(int iButton)
        {
            Player activePlayer = Game.manager().activePlayer();
            int numDecisions = activePlayer.getNumDecisions();

            bool isCurrent = mManager.Selection.getCurrentIdleTurnState() == IdleTurnState.DECISION;
            updateIdleButton(iButton, numDecisions > 0, numDecisions, "Cycle_Decisions", "CYCLE_IDLE_DECISIONS", isCurrent);
            return isCurrent;
        }

        /// <summary>
        /// Writes one cycle button's state. The image keys are built by adding a suffix to the base
        /// name: for "Cycle_Cities" while current, NormalImage becomes "Cycle_Cities_Highlighted",
        /// so the current button looks highlighted even at rest.
        /// </summary>
        protected virtual void updateIdleButton(int iButton, bool bEnabled, int iNumIdle, string zImage, string zData, bool bCurrent)
        {
            UIAttributeTag tag = ui.GetUIAttributeTag("CycleButton", iButton);

            tag.SetBool("IsInteractable", bEnabled);
            tag.SetInt("NumIdle", iNumIdle);
            tag.SetKey("NormalImage", zImage + (bCurrent ? "_Highlighted" : "_Normal"));
            tag.SetKey("HighlightedImage", zImage + "_Highlighted");
            tag.SetKey("PressedImage", zImage + "_Pressed");
            tag.SetKey("DisabledImage", zImage + "_Disabled");
            tag.SetKey("Data", zData);
            tag.SetBool("Current", bCurrent);
        }

        /// <summary>
        /// With Control held, acts on every unit from getOrderedCycleUnits for the group. With
        /// Shift held as well, each unit is woken; with Control alone, each unit that
        /// shouldSkipUnitSelection does not exclude is passed. Without Control, the selection just
        /// cycles to the next item of the given idle state.
        /// </summary>
        protected virtual void cycleIdleUnits(IdleTurnState eIdleTurnState, UnitCycleGroupType eUnitCycleGroup)
        {
            if (Interfaces.Input.isControlDown())
            {
                List<Unit> orderedUnits = mManager.Selection.getOrderedCycleUnits(eUnitCycleGroup);

                for (int iI = 0; iI < orderedUnits.Count; iI++)
                {
                    Unit unit = orderedUnits[iI];

                    if (Interfaces.Input.isShiftDown())
                    {
                        mManager.sendWake(orderedUnits[iI]);
                    }
                    else
                    {
                        // Uses the same shouldSkipUnitSelection arguments (false, true) as
                        // countIdleUnits, so a unit skipped here is also left out of the button's
                        // idle count.
                        if (!mManager.Selection.shouldSkipUnitSelection(unit, false, true))
                        {
                            mManager.sendPass(orderedUnits[iI]);
                        }
                    }
                }
            }
            else
            {
                mManager.Selection.cycleGroup(eIdleTurnState, false);
            }
        }

        /// <summary>
        /// Counts the active player's units that belong to eCycleGroup and that
        /// shouldSkipUnitSelection does not exclude. Null entries from unitAt are ignored, and the
        /// result is 0 when the player has no units.
        /// </summary>
        protected virtual int countIdleUnits(UnitCycleGroupType eCycleGroup)
        {
            int iCount = 0;

            for (int i = 0; i < Game.manager().activePlayer().getNumUnits(); i++)
            {
                Unit unit = Game.manager().activePlayer().unitAt(i);
                if (unit != null)
                {
                    if (unit.getUnitCycleGroup() == eCycleGroup)
                    {
                        if (!mManager.Selection.shouldSkipUnitSelection(unit, false, true))
                        {
                            iCount++;
                        }
                    }
                }
            }

            return iCount;
        }

        /// <summary>
        /// Maps a button slot to the idle state it shows through IdleCyclePriority; iButton must be
        /// a valid index into that table.
        /// </summary>
        public virtual IdleTurnState getIdleButton(int iButton) => IdleCyclePriority[iButton];

        public virtual void updateIdleButtons()
        {
            using var profileScope = new UnityProfileScope("ClientUI.updateIdleButtons");
            int currentButton = -1;

            // One pass per slot up to NUM_TYPES. A slot whose state has no case leaves its button
            // untouched and cannot be current. If several slots report current, the last one wins;
            // if none does, CycleButton-Index stays -1.
            for (int i = 0; i < (int)IdleTurnState.NUM_TYPES; i++)
            {
                bool isCurrent = false;
                switch (getIdleButton(i))
                {
                    case IdleTurnState.DECISION:
                        isCurrent = updateDecisionsIdleButton(i);
                        break;
                    case IdleTurnState.UNIT_CIVILIAN:
                        isCurrent = updateBuildUnitIdleButton(i);
                        break;
                    case IdleTurnState.UNIT_MILITARY:
                        isCurrent = updateMilitaryUnitIdleButton(i);
                        break;
                    case IdleTurnState.UNIT_EXPLORATION:
                        isCurrent = updateExplorationUnitIdleButton(i);
                        break;
                    case IdleTurnState.CITY:
                        isCurrent = updateCityIdleButton(i);
                        break;
                }

                if (isCurrent) 
                    currentButton = i;
            }

            ui.SetUIAttribute<int>("CycleButton-Index", currentButton);
            // End turn is interactable either when the player can end the turn or when a research
            // choice is still owed.
            ui.SetUIAttribute<bool>("EndTurn-IsInteractable",
                mManager.activePlayer().canEndTurn(false) || mManager.activePlayer().shouldChooseResearch());
        }

        /// <summary>
        /// NoHurry is checked before Repeat, so a project with both flags gets "projectNoHurry"; a
        /// project with neither is shown as permanent.
        /// </summary>
        public virtual string getProjectBackground(ProjectType eProject)
        {
            InfoProject projectInfo = Infos.project(eProject);

            if (projectInfo.mbNoHurry)
            {
                return "projectNoHurry";
            }

            if (projectInfo.mbRepeat)
            {
                return "projectRepeatable";
            }

            return "projectPermanent";
        }

        /// <summary>
        /// Fills one queue row. The link label goes into sb, and progress becomes two fractions of
        /// the build threshold. Example: progress 30, threshold 120, rate 12 gives x = 0.25 (fill
        /// so far) and y = 0.1 (one turn's gain). A threshold of 0 gives x = 0 and y = 1, which
        /// avoids dividing by zero.
        /// </summary>
        protected virtual void updateActiveCityBuildInfo(City city, CityQueueData queue, UIAttributeTag tag, int index)
        {
            using var scopedStringBuilder = CollectionCache.GetStringBuilderScoped();
            StringBuilder sb = scopedStringBuilder.Value;
            HelpText.getQueueLink(sb, queue, city, Game, index != 0, true);
            int turns = city.getBuildTurnsLeft(queue);
            int progress = city.getBuildProgress(queue);
            int threshold = city.getBuildThreshold(queue);
            var progressData = new Vector2
            {
                x = threshold == 0 ? 0f : (float)progress / threshold,
                y = threshold == 0 ? 1f : (float)city.getBuildRate(queue.meBuild, queue.miType) / threshold
            };

            // Both fractions are formatted culture-invariant with up to two decimals, so the
            // decimal separator does not depend on the locale and the comma-joined pair stays two
            // values.
            var textVariable = HelpText.buildCommaData(
                progressData.x.TEXTVAR(0, 2, NumberFormatOptions.CULTURE_INVARIANT),
                progressData.y.TEXTVAR(0, 2, NumberFormatOptions.CULTURE_INVARIANT));

            // The fill colour's yield comes from the build kind: projects and specialists use the
            // civics yield, and units use their own production yield. Any other kind keeps NONE
            // and gets no icon or background here.
            YieldType eProductionYield = YieldType.NONE;
            if (queue.meBuild == Infos.Globals.PROJECT_BUILD)
            {
                ProjectType eProject = (ProjectType)queue.miType;
                eProductionYield = Infos.Globals.CIVICS_YIELD;
                tag.SetKey("Production-Icon", spriteRepo.GetSpriteNameByName(Infos.project(eProject).mzIcon));
                tag.SetKey("Production-BG", getProjectBackground(eProject));

                // Only the active build (index 0) gets CITY_ACTIVE_BUILD widget data: city ID,
                // build type, item, extra data and turns left.
                if (index == 0)
                {
                    using (var widgetData = new WidgetDataScope("CITY_ACTIVE_BUILD", StringCache.ToStringCached(city.getID()), Infos.build(Infos.Globals.PROJECT_BUILD).mzType,
                               StringCache.ToStringCached(eProject), "", StringCache.ToStringCached(turns)))
                    {
                        tag.SetKey("Production-Type", widgetData.Type);
                        tag.SetKey("Production-Data", widgetData.DataList);
                    }
                }
            }
            else if (queue.meBuild == Infos.Globals.SPECIALIST_BUILD)
            {
                SpecialistType eSpecialist = (SpecialistType)queue.miType;
                eProductionYield = Infos.Globals.CIVICS_YIELD;
                tag.SetKey("Production-Icon", spriteRepo.GetSpriteName(eSpecialist));
                tag.SetKey("Production-BG", "queue_specialist");

                if (index == 0)
                {
                    // Specialists are the only kind that passes queue.miData as the extra widget
                    // field; projects and units pass an empty string.
                    using (var widgetData = new WidgetDataScope("CITY_ACTIVE_BUILD", StringCache.ToStringCached(city.getID()), Infos.build(Infos.Globals.SPECIALIST_BUILD).mzType,
                               StringCache.ToStringCached(eSpecialist), StringCache.ToStringCached(queue.miData), StringCache.ToStringCached(turns)))
                    {
                        tag.SetKey("Production-Type", widgetData.Type);
                        tag.SetKey("Production-Data", widgetData.DataList);
                    }
                }
            }
            else if (queue.meBuild == Infos.Globals.UNIT_BUILD)
            {
                UnitType eUnit = (UnitType)queue.miType;
                eProductionYield = Infos.unit(eUnit).meProductionType;
                tag.SetKey("Production-Icon", spriteRepo.GetPortraitSpritePath(eUnit));
                tag.SetKey("Production-BG", "queue_unit");

                if (index == 0)
                {
                    using (var widgetData = new WidgetDataScope("CITY_ACTIVE_BUILD", StringCache.ToStringCached(city.getID()), Infos.build(Infos.Globals.UNIT_BUILD).mzType,
                               StringCache.ToStringCached(eUnit), "", StringCache.ToStringCached(turns)))
                    {
                        tag.SetKey("Production-Type", widgetData.Type);
                        tag.SetKey("Production-Data", widgetData.DataList);
                    }
                }
            }

            // Two colours are written to match the two fill amounts: the yield colour for
            // progress, and the same colour blended halfway to black for the per-turn overlay,
            // joined as "RRGGBBAA,RRGGBBAA".
            using (var scopedStringBuilderValues = CollectionCache.GetStringBuilderScoped())
            {
                var primaryFillColor = ColorManager.GetColor(Infos.yield(eProductionYield).meColor);
                var overlayColor = Color.Lerp(primaryFillColor, Color.black, 0.5f);
                var fillColors = scopedStringBuilderValues.Value;

                fillColors.ToHtmlStringRGBA(primaryFillColor).Append(',');
                fillColors.ToHtmlStringRGBA(overlayColor);
                tag.SetTEXT("Production-FillAmounts", TextManager, textVariable);
                tag.SetKey("Production-FillColors", fillColors);
            }

            TextVariable turnsText = HelpText.buildTurnsTextVariable(turns, Game, false);
            tag.SetTEXT("ProgressText", TextManager, HelpText.buildCityQueueProgress(city, queue));

            // For the active build, ActiveProduction-Label is set from sb before anything is
            // appended. Spacing and the turns text are then added only when turns is positive, and
            // Production-Label is set after that. Moving the first SetKey below the append would
            // change that label.
            if (index == 0)
            {
                tag.SetKey("ActiveProduction-Label", sb);
                if (turns > 0)
                {
                    HelpText.buildSpacedText(sb, 0.5f);
                    sb.Append(turnsText.ToString(TextManager));
                }

                tag.SetKey("Production-Label", sb);
                tag.SetBool("ProgressBar-IsActive", true);
            }
            else
            {
                // Queued rows are numbered from 0 starting with the first entry after the active
                // build. Their progress bar appears only once some progress has been made.
                tag.SetInt("Order", index - 1);
                tag.SetBool("ProgressBar-IsActive", progressData.x > 0);
                tag.SetKey("Production-Label", sb);
            }

            // Cancelling is offered only for the active player's own city, when the city allows
            // cancelling that entry, and never while the city is on auto-build.
            tag.SetBool("Cancel-IsInteractable", city.getPlayer() == mManager.getActivePlayer()
                                                 && city.canCancelBuildQueue(queue, index) && !city.isAutoBuild());
            tag.SetTEXT("TurnsLeft", TextManager, turnsText);
        }

        /// <summary>
        /// Fills a queue row only when the active team can see the city's info and a queue entry
        /// exists. Otherwise it zeroes the fill amounts to "0,0" and marks production inactive, so
        /// a hidden city shows no progress.
        /// </summary>
        protected virtual void updateActiveBuildDisplay(City city, UIAttributeTag attribute, CityQueueData queue, int index,
            bool isQueueButton = false, int spacing = 2, bool includeRepeat = true)
        {
            if (city.isInfoVisible(mManager.getActiveTeam(), mManager) && queue != null)
            {
                updateActiveCityBuildInfo(city, queue, attribute, index);
                attribute.SetBool("Production-IsActive", true);
            }
            else
            {
                attribute.SetKey("Production-FillAmounts", "0,0");
                attribute.SetBool("Production-IsActive", false);
            }
        }

        /// <summary>
        /// With no selected city, hides the queue panel and hurry buttons and clears HasBuild, the
        /// same reset updateQueuePanel does. Otherwise it builds five hurry buttons in a fixed
        /// order (civics, training, money, population, orders); each is interactable only if the
        /// matching canHurry check passes.
        /// </summary>
        protected virtual void updateHurryButtons()
        {
            using var p = new UnityProfileScope("ClientUI.updateHurryButtons");
            City city = mManager.Selection.getSelectedCity();
            if (city == null)
            {
                mQueuePanel.IsActive = false;
                mQueueHurryButtons.IsActive = false;
                ui.GetUIAttributeTag("QueuePanel-ActiveBuild")
                    .SetBool("HasBuild", false);
                return;
            }

            using var _ = CollectionCache.GetListScoped(out List<UIButtonData> buttonData);

            buttonData.Add(new UIButtonData(spriteRepo.GetSpritePath(Infos.Globals.CIVICS_YIELD),
                CreateWidgetData(ItemType.HURRY_CIVICS, city.getID()), city.canHurryCivicsBuild()));

            buttonData.Add(new UIButtonData(spriteRepo.GetSpritePath(Infos.Globals.TRAINING_YIELD),
                CreateWidgetData(ItemType.HURRY_TRAINING, city.getID()), city.canHurryTrainingBuild()));

            buttonData.Add(new UIButtonData(spriteRepo.GetSpritePath(Infos.Globals.MONEY_YIELD),
                CreateWidgetData(ItemType.HURRY_MONEY, city.getID()), city.canHurryMoneyBuild()));

            buttonData.Add(new UIButtonData(spriteRepo.GetSpritePath(HUDIconTypes.SPECIALIST),
                CreateWidgetData(ItemType.HURRY_POPULATION, city.getID()), city.canHurryPopulationBuild()));

            buttonData.Add(new UIButtonData(spriteRepo.GetSpritePath(Infos.Globals.ORDERS_YIELD),
                CreateWidgetData(ItemType.HURRY_ORDERS, city.getID()), city.canHurryOrdersBuild()));

            // num follows the loop index over all entries, so Count ends at five and the hurry
            // button group is set active whenever a city is selected.
            int num = 0;
            using (var scopedStringBuffer = CollectionCache.GetStringBuilderScoped())
            {
                var sb = scopedStringBuffer.Value;
                for (int i = 0; i < buttonData.Count; i++)
                {
                    UIButtonData data = buttonData[i];
                    UIAttributeTag tag = mQueueHurryButtons.GetSubTag("-Button", num);
                    tag.SetKey("ItemType", data.Data.Type);
                    tag.SetKey("Icon", data.Label);
                    tag.SetBool("IsInteractable", data.IsInteractable);
                    // The shared builder is cleared before each button's data is appended, so no
                    // button's data string carries text from the button before it.
                    data.Data.AppendDataString(sb.Clear());
                    tag.DataSB = sb;
                    num++;
                }

                mQueueHurryButtons.Count = num;
                mQueueHurryButtons.IsActive = num > 0;
            }
        }

        /// <summary>
        /// Refreshes the hurry buttons and, when the city has a build, the yield-cost tag and up to
        /// five queue rows. It then saves the full queue as the snapshot the next call compares
        /// against.
        /// </summary>
        protected virtual void updateQueuePanel()
        {
            using var p = new UnityProfileScope("ClientUI.updateQueuePanel");
            City city = mManager.Selection.getSelectedCity();

            if (city == null)
            {
                mQueuePanel.IsActive = false;
                mQueueHurryButtons.IsActive = false;
                ui.GetUIAttributeTag("QueuePanel-ActiveBuild")
                    .SetBool("HasBuild", false);
                return;
            }

            updateHurryButtons();

            if (city.hasBuild())
            {
                bool animcheck;

                YieldType currentYield = YieldType.NONE;

                UIAttributeTag yieldTag = mSelectedPanel.GetSubTag("-City-YieldCost");
                CityQueueData cityBuild = city.getCurrentBuild();

                // The same build-kind to yield mapping as in updateActiveCityBuildInfo: civics for
                // projects and specialists, the unit's production yield for units, and NONE for
                // anything else, which hides the yield-cost tag.
                if (cityBuild.meBuild == Infos.Globals.PROJECT_BUILD)
                {
                    currentYield = Infos.Globals.CIVICS_YIELD;
                }
                else if (cityBuild.meBuild == Infos.Globals.SPECIALIST_BUILD)
                {
                    currentYield = Infos.Globals.CIVICS_YIELD;
                }
                else if (cityBuild.meBuild == Infos.Globals.UNIT_BUILD)
                {
                    UnitType eUnit = (UnitType)cityBuild.miType;
                    currentYield = Infos.unit(eUnit).meProductionType;
                }

                if (currentYield != YieldType.NONE)
                {
                    yieldTag.SetKey("Name", TEXT(Infos.yield(currentYield).meName));
                    yieldTag.SetKey("Color", ColorManager.GetColorHex(Infos.yield(currentYield).meColor));
                    using (var scopedStringBuilder = CollectionCache.GetStringBuilderScoped())
                        yieldTag.SetKey("Label",
                            HelpText.buildYieldValueIconLink(scopedStringBuilder.Value, currentYield, city.calculateCurrentYield(currentYield, false),
                                true, false, 10));
                    yieldTag.ItemType = StringCache.ToStringCached(ItemType.HELP_LINK);
                    // The yield tag's help link data is "HELP_CITY_YIELD,cityID,yield", giving the
                    // link both the city and the yield.
                    using (var scopedStringBuilder = CollectionCache.GetStringBuilderScoped())
                        yieldTag.DataSB = scopedStringBuilder.Value.Append(StringCache.ToStringCached(LinkType.HELP_CITY_YIELD))
                            .Append(',').Append(StringCache.ToStringCached(city.getID()))
                            .Append(',').Append(StringCache.ToStringCached(currentYield));
                }

                yieldTag.IsActive = currentYield != YieldType.NONE;
                // animcheck is true only for the same city as last time, when the current queue is
                // the saved one with one new entry at the front. Example: saved [A,B], now
                // [X,A,B]: count 2 equals 3 - 1, A differs from X, and A and B match nodes 1 and 2
                // in build, type, data and progress.
                animcheck = false;
                if (lastSelectedCityID == city.getID())
                {
                    if (lastSelectedCityQueue.Count > 0 && lastSelectedCityQueue.Count == city.getBuildCount() - 1 &&
                        lastSelectedCityQueue[0] != city.getCurrentBuild())
                    {
                        animcheck = true;

                        for (int i = 0; i < city.getBuildCount() - 1; i++)
                        {
                            CityQueueData node = city.getBuildQueueNode(i + 1);
                            if (lastSelectedCityQueue[i].meBuild != node.meBuild || lastSelectedCityQueue[i].miType != node.miType ||
                                lastSelectedCityQueue[i].miData != node.miData || lastSelectedCityQueue[i].miProgress != node.miProgress)
                            {
                                animcheck = false;
                                break;
                            }
                        }
                    }
                }

                // Row i gets its effect only when the same city is still selected, the queue was
                // not front-inserted (animcheck false), and i lies past the saved queue's length.
                // Example: saved 2 entries, now 3, so only row 2 gets the effect; a newly selected
                // city gets none.
                for (int i = 0; i < Math.Min(city.getBuildCount(), 5); i++)
                {
                    UIAttributeTag buildTag = ui.GetUIAttributeTag("QueuePanel-Button", StringCache.ToStringCached(i));
                    updateActiveBuildDisplay(city, buildTag, city.getBuildQueueNode(i), i, true);
                    buildTag.IsActive = true;
                    buildTag.SetBool("Effect-IsActive",
                        !animcheck
                        && lastSelectedCityID == city.getID()
                        && !(lastSelectedCityQueue.Count > i));
                }

                // Hides the rows from the current build count up to the fixed limit of five.
                // Counts of five or more leave nothing to hide.
                for (int i = city.getBuildCount(); i < 5; i++)
                {
                    ui.GetUIAttributeTag("QueuePanel-Button", StringCache.ToStringCached(i)).IsActive = false;
                }

                // The snapshot is rebuilt only after the effect flags are computed, since those
                // flags compare against the previous call's queue. All entries are saved, not just
                // the five shown.
                lastSelectedCityQueue.Clear();
                for (int i = 0; i < city.getBuildCount(); i++)
                {
                    lastSelectedCityQueue.Add(city.getBuildQueueNode(i));
                }
                lastSelectedCityID = city.getID();

                // The queue panel is shown only when something is queued behind the active build.
                mQueuePanel.IsActive = city.getBuildCount() > 1;
            }
            else
            {
                // With no build, the panel is hidden and the saved snapshot and city ID are left
                // as they were.
                mQueuePanel.IsActive = false;
            }

            // Runs for every selected city, whether or not it has a build.
            HighlightQueuedSpecialists();
        }
    }
}
