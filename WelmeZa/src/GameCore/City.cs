using System;
using Ixretec.UIInterfaces;
using Ixretec.SystemCore;
using System.Collections.Generic;
using System.Linq;

using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
    public partial class City : GameCoreObject
    {
        #region Luxury
        /// <summary>
        /// The turn a luxury began for this resource, or -1 when the city has none; isLuxury, the
        /// count and the trade length all read this one array.
        /// </summary>
        public virtual int getLuxuryTurn(ResourceType eIndex)
        {
            return mpCurrentData.maiLuxuryTurn[(int)eIndex];
        }

        public virtual bool isLuxury(ResourceType eIndex)
        {
            return getLuxuryTurn(eIndex) != -1;
        }

        /// <summary>
        /// Walks every resource type from FIRST up to resourcesNum and counts those whose luxury
        /// turn is set, that is, not -1.
        /// </summary>
        public virtual int getLuxuryCount()
        {
            int iCount = 0;
            for (ResourceType eResource = ResourceType.FIRST; eResource < infos().resourcesNum(); eResource++)
            {
                if (isLuxury(eResource))
                {
                    iCount++;
                }
            }

            return iCount;
        }

        /// <summary>
        /// Turns since the luxury began: on turn 40 with a luxury turn of 32 this gives 8. A
        /// resource without a luxury returns 0 rather than a distance measured from -1.
        /// </summary>
        public virtual int getLuxuryTradeLength(ResourceType eIndex)
        {
            if (isLuxury(eIndex))
            {
                return game().getTurn() - getLuxuryTurn(eIndex);
            }

            return 0;
        }

        /// <summary>
        /// The old value's effects are lifted before the write and the new value's applied after
        /// it. resetLuxury does nothing while the value is -1, so going from -1 to a turn only adds
        /// effects and going back to -1 only removes them; moving from one start turn to another
        /// removes and re-adds, leaving the counts as they were.
        /// </summary>
        public virtual void setLuxuryTurn(ResourceType eIndex, int iNewValue)
        {
            if (getLuxuryTurn(eIndex) != iNewValue)
            {
                // Must run before the write, because resetLuxury checks the old turn through
                // isLuxury to decide whether there is anything to remove.
                resetLuxury(eIndex, -1);
                updateLastData(DirtyType.maiLuxuryTurn, mpCurrentData.maiLuxuryTurn, ref mpLastUpdateData.maiLuxuryTurn);
                mpCurrentData.maiLuxuryTurn[(int)eIndex] = iNewValue;
                // Runs after the write so isLuxury sees the new turn; for a new value of -1
                // nothing is added back.
                resetLuxury(eIndex, 1);
            }
        }

        /// <summary>
        /// -1 is the no-luxury marker that isLuxury tests for.
        /// </summary>
        public virtual void clearLuxuryTurn(ResourceType eIndex)
        {
            setLuxuryTurn(eIndex, -1);
        }

        /// <summary>
        /// Clears each resource in turn; resources already at -1 are skipped by the equality check
        /// in setLuxuryTurn, so no tracking or effect change happens for them.
        /// </summary>
        public virtual void clearLuxuryTurnAll()
        {
            for (ResourceType eResource = ResourceType.FIRST; eResource < infos().resourcesNum(); eResource++)
            {
                clearLuxuryTurn(eResource);
            }
        }

        /// <summary>
        /// With iChange 1 applies the effects of a held luxury, with -1 removes them. The player's
        /// count for the resource moves by -iChange while the city's effect counts move by iChange.
        /// The general luxury effect always moves, and when the city has a family, that family
        /// class's own effect for this resource moves too.
        /// </summary>
        protected virtual void resetLuxury(ResourceType eResource, int iChange)
        {
            if (isLuxury(eResource))
            {
                player().changeLuxuryCount(eResource, -iChange);
                changeEffectCityCount(infos().Globals.LUXURY_EFFECTCITY, iChange);

                if (hasFamily())
                {
                    // The family class maps each resource to an effect; NONE means the class gives
                    // nothing extra for this resource.
                    EffectCityType eLuxuryEffectCity = familyClass().maeLuxuryEffectCity[(int)eResource];
                    if (eLuxuryEffectCity != EffectCityType.NONE)
                    {
                        changeEffectCityCount(eLuxuryEffectCity, iChange);
                    }
                }
            }
        }

        /// <summary>
        /// Used around a family change and by resetAllCityEffect, so every luxury effect can be
        /// lifted and reapplied together while the value they depend on changes.
        /// </summary>
        protected virtual void resetLuxuryAll(int iChange)
        {
            for (ResourceType eResource = ResourceType.FIRST; eResource < infos().resourcesNum(); eResource++)
            {
                resetLuxury(eResource, iChange);
            }
        }
        #endregion

        #region Agent
        /// <summary>
        /// Turn this player's agent was placed here, or -1 when the player has no agent in the
        /// city.
        /// </summary>
        public virtual int getAgentTurn(PlayerType eIndex)
        {
            return mpCurrentData.maiAgentTurn[(int)eIndex];
        }

        public virtual bool isAgentPlayer(PlayerType eIndex)
        {
            return getAgentTurn(eIndex) != -1;
        }

        /// <summary>
        /// True when any player on eTeam has an agent turn set here; players are matched by team,
        /// so a teammate's agent counts for the whole team. Stops at the first match.
        /// </summary>
        public virtual bool isAgentTeam(TeamType eTeam)
        {
            for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
            {
                Player pLoopPlayer = game().player(eLoopPlayer);

                if (pLoopPlayer.getTeam() == eTeam)
                {
                    if (isAgentPlayer(eLoopPlayer))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A renderer showing the whole map sees everything. Otherwise the owning team always sees
        /// the city, and other teams need an agent: an agent character in character games, an agent
        /// turn in other games. A null pManager makes the first test compare null with true, which
        /// is false, so the checks below decide.
        /// </summary>
        public virtual bool isInfoVisible(TeamType eTeam, ClientCore.ClientManager pManager)
        {
            if (pManager?.Renderer.isShowAllMap(true) == true)
            {
                return true;
            }

            if (getTeam() == eTeam)
            {
                return true;
            }
            else if (game().isCharacters())
            {
                return hasTeamAgentCharacter(eTeam);
            }
            else
            {
                return isAgentTeam(eTeam);
            }
        }

        /// <summary>
        /// Tracked write only, with no reveals and no character clearing; setAgentTurn adds those
        /// on top.
        /// </summary>
        public virtual void loadAgentTurn(PlayerType eIndex, int iNewValue)
        {
            if (getAgentTurn(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiAgentTurn, mpCurrentData.maiAgentTurn, ref mpLastUpdateData.maiAgentTurn);
                mpCurrentData.maiAgentTurn[(int)eIndex] = iNewValue;
            }
        }

        /// <summary>
        /// After the write, a set agent reveals tiles to the player's team: in character games only
        /// the city tile, in other games each territory tile. Clearing the turn also clears the
        /// agent character, so the two markers are dropped together.
        /// </summary>
        public virtual void setAgentTurn(PlayerType eIndex, int iNewValue)
        {
            if (getAgentTurn(eIndex) != iNewValue)
            {
                // Writing first means isAgentPlayer below already reads the new value when
                // choosing between revealing and clearing.
                loadAgentTurn(eIndex, iNewValue);

                if (isAgentPlayer(eIndex))
                {
                    if (game().isCharacters())
                    {
                        tile().doTileReveal(game().player(eIndex).getTeam(), eIndex, 1, false);
                    }
                    else
                    {
                        TeamType eTeam = game().player(eIndex).getTeam();

                        foreach (int iTileID in getTerritoryTiles())
                        {
                            game().tile(iTileID).doTileReveal(eTeam, eIndex, 1, false);
                        }
                    }
                }
                else
                {
                    clearAgentCharacter(eIndex);
                }
            }
        }

        /// <summary>
        /// Adds to the stored turn through setAgentTurn: a stored turn of 5 and iChange 2 gives 7,
        /// while a sum that lands on -1 acts as a clear and drops the agent character.
        /// </summary>
        public virtual void changeAgentTurn(PlayerType eIndex, int iChange)
        {
            setAgentTurn(eIndex, getAgentTurn(eIndex) + iChange);
        }

        public virtual void clearAgentTurn(PlayerType eIndex)
        {
            setAgentTurn(eIndex, -1);
        }

        /// <summary>
        /// ID of the character serving as this player's agent in the city, or -1 when none.
        /// </summary>
        public virtual int getAgentCharacterID(PlayerType eIndex)
        {
            return mpCurrentData.maiAgentCharacterID[(int)eIndex];
        }

        public virtual bool hasAgentCharacter(PlayerType eIndex)
        {
            return getAgentCharacterID(eIndex) != -1;
        }

        /// <summary>
        /// Same team matching as isAgentTeam, but for agent characters; isInfoVisible uses it in
        /// character games.
        /// </summary>
        public virtual bool hasTeamAgentCharacter(TeamType eTeam)
        {
            for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
            {
                Player pLoopPlayer = game().player(eLoopPlayer);

                if (pLoopPlayer.getTeam() == eTeam)
                {
                    if (hasAgentCharacter(eLoopPlayer))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Null when no agent character is set for the player.
        /// </summary>
        public virtual Character agentCharacter(PlayerType eIndex)
        {
            if (hasAgentCharacter(eIndex))
            {
                return game().character(getAgentCharacterID(eIndex));
            }

            return null;
        }

        /// <summary>
        /// Keeps the link both ways: the previous character's city agent ID is set to -1 before the
        /// write, and the new character is pointed at this city after it. Only characters that
        /// game().character returns as non-null are linked.
        /// </summary>
        public virtual void loadAgentCharacterID(PlayerType eIndex, int iNewValue)
        {
            if (getAgentCharacterID(eIndex) != iNewValue)
            {
                // Read before the write, since agentCharacter looks the character up from the
                // stored ID.
                Character pPrevCharacter = agentCharacter(eIndex);
                Character pNewCharacter = game().character(iNewValue);

                if (pPrevCharacter != null)
                {
                    pPrevCharacter.setCityAgentID(-1);
                }

                updateLastData(DirtyType.maiAgentCharacterID, mpCurrentData.maiAgentCharacterID, ref mpLastUpdateData.maiAgentCharacterID);
                mpCurrentData.maiAgentCharacterID[(int)eIndex] = iNewValue;

                if (pNewCharacter != null)
                {
                    pNewCharacter.setCityAgentID(getID());
                }
            }
        }

        /// <summary>
        /// Setting a character, any value other than -1, first reveals every territory tile to that
        /// player's team; clearing only drops the link through loadAgentCharacterID.
        /// </summary>
        public virtual void setAgentCharacterID(PlayerType eIndex, int iNewValue)
        {
            if (getAgentCharacterID(eIndex) != iNewValue)
            {
                if (iNewValue != -1)
                {
                    TeamType eTeam = game().player(eIndex).getTeam();

                    foreach (int iTileID in getTerritoryTiles())
                    {
                        game().tile(iTileID).doTileReveal(eTeam, eIndex, 1, false);
                    }
                }

                loadAgentCharacterID(eIndex, iNewValue);
            }
        }

        /// <summary>
        /// -1 releases the previous character's city agent ID as well, through
        /// loadAgentCharacterID.
        /// </summary>
        public virtual void clearAgentCharacter(PlayerType eIndex)
        {
            setAgentCharacterID(eIndex, -1);
        }
        #endregion

        #region Culture
        /// <summary>
        /// Extra culture steps a team has earned after its culture reached the last type;
        /// growCulture adds to this instead of raising the type.
        /// </summary>
        public virtual int getTeamCultureStep(TeamType eIndex)
        {
            return mpCurrentData.maiTeamCultureStep[(int)eIndex];
        }

        /// <summary>
        /// Reads the step of the last team to hold the city, not the current owner, so the value
        /// does not depend on a player holding it now.
        /// </summary>
        public virtual int getCultureStep()
        {
            return getTeamCultureStep(getLastTeam());
        }

        /// <summary>
        /// Tracked write with no effects attached; the step only counts through getLevel.
        /// </summary>
        public virtual void setTeamCultureStep(TeamType eIndex, int iNewValue)
        {
            if (getTeamCultureStep(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiTeamCultureStep, mpCurrentData.maiTeamCultureStep, ref mpLastUpdateData.maiTeamCultureStep);
                mpCurrentData.maiTeamCultureStep[(int)eIndex] = iNewValue;
            }
        }
        #endregion

        #region DiscontentLevel
        /// <summary>
        /// Discontent level kept per team, so each owner has its own level for this city.
        /// </summary>
        public virtual int getTeamDiscontentLevel(TeamType eIndex)
        {
            return mpCurrentData.maiTeamDiscontentLevel[(int)eIndex];
        }

        /// <summary>
        /// An ownerless city reads as level 0.
        /// </summary>
        public virtual int getDiscontentLevel()
        {
            if (hasPlayer())
            {
                return getTeamDiscontentLevel(getTeam());
            }

            return 0;
        }

        /// <summary>
        /// A helper maps the level to a modifier for the yield; calculateCurrentYield adds it to
        /// the city's own modifier.
        /// </summary>
        public virtual int getDiscontentLevelYieldModifier(YieldType eYield)
        {
            return infos().Helpers.getDiscontentLevelYieldModifier(getDiscontentLevel(), eYield);
        }

        /// <summary>
        /// Tracked write only; setDiscontentLevel adds the clamping, the highest-level record and
        /// the opinion update.
        /// </summary>
        public virtual void loadTeamDiscontentLevel(TeamType eIndex, int iNewValue)
        {
            if (getTeamDiscontentLevel(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiTeamDiscontentLevel, mpCurrentData.maiTeamDiscontentLevel, ref mpLastUpdateData.maiTeamDiscontentLevel);
                mpCurrentData.maiTeamDiscontentLevel[(int)eIndex] = iNewValue;
            }
        }

        /// <summary>
        /// Ignored for an ownerless city. A negative value stores level 0 and also wipes the
        /// discontent yield progress. A new highest level fires the discontent event: at level 2
        /// with highest 2, a change of +1 stores 3, records highest 3 and fires the event, while a
        /// later fall to 2 and rise back to 3 fires nothing.
        /// </summary>
        protected virtual void setDiscontentLevel(int iNewValue)
        {
            if (!hasPlayer())
            {
                return;
            }

            if (getTeamDiscontentLevel(getTeam()) != iNewValue)
            {
                if (iNewValue >= 0)
                {
                    loadTeamDiscontentLevel(getTeam(), iNewValue);
                }
                else
                {
                    loadTeamDiscontentLevel(getTeam(), 0);
                    setYieldProgress(infos().Globals.DISCONTENT_YIELD, 0);
                }

                // Compared against the raw iNewValue, so a negative request never raises the
                // highest level.
                if (getTeamDiscontentLevelHighest(getTeam()) < iNewValue)
                {
                    setTeamDiscontentLevelHighest(getTeam(), iNewValue);

                    player().doEventTrigger(infos().Globals.CITY_DISCONTENT_EVENTTRIGGER, this);
                }

                // Discontent counts in the family's opinion of the owner, so the owner recomputes
                // it after every real change.
                updateFamilyOpinion();
            }
        }

        /// <summary>
        /// Builds on getDiscontentLevel, which is 0 for an ownerless city; setDiscontentLevel then
        /// returns without change for such a city.
        /// </summary>
        public virtual void changeDiscontentLevel(int iChange)
        {
            setDiscontentLevel(getDiscontentLevel() + iChange);
        }

        public virtual int getTeamDiscontentLevelHighest(TeamType eIndex)
        {
            return mpCurrentData.maiTeamDiscontentLevelHighest[(int)eIndex];
        }

        public virtual void setTeamDiscontentLevelHighest(TeamType eIndex, int iNewValue)
        {
            if (getTeamDiscontentLevelHighest(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiTeamDiscontentLevelHighest, mpCurrentData.maiTeamDiscontentLevelHighest, ref mpLastUpdateData.maiTeamDiscontentLevelHighest);
                mpCurrentData.maiTeamDiscontentLevelHighest[(int)eIndex] = iNewValue;
            }
        }
        #endregion

        #region EventStory
        /// <summary>
        /// Map from story type to the turn it happened; a missing key means the story has not
        /// happened.
        /// </summary>
        protected virtual DictionaryList<EventStoryType, int> getEventStoryTurns()
        {
            return mpCurrentData.mdEventStoryTurn;
        }

        /// <summary>
        /// Missing entries read as -1, the same not-set marker used by the per-index arrays.
        /// </summary>
        public virtual int getEventStoryTurn(EventStoryType eIndex)
        {
            if (!getEventStoryTurns().TryGetValue(eIndex, out int iValue))
	        {
                return -1;
	        }

            return iValue;
        }

        public virtual bool isEventStory(EventStoryType eIndex)
        {
            return getEventStoryTurn(eIndex) != -1;
        }

        /// <summary>
        /// Writes through the dictionary indexer, adding or replacing. Setting -1 stores an entry
        /// of -1 instead of removing the key, which still reads as no story.
        /// </summary>
        public virtual void setEventStoryTurn(EventStoryType eIndex, int iNewValue)
        {
            if (getEventStoryTurn(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.mdEventStoryTurn, mpCurrentData.mdEventStoryTurn, ref mpLastUpdateData.mdEventStoryTurn);
                mpCurrentData.mdEventStoryTurn[eIndex] = iNewValue;
            }
        }
        #endregion

        #region Religion
        /// <summary>
        /// One flag per religion type; setReligion keeps the counts and effects in step with it.
        /// </summary>
        public virtual bool isReligion(ReligionType eIndex)
        {
            return mpCurrentData.mabReligion[(int)eIndex];
        }

        /// <summary>
        /// The holy city is stored on the game, not on the city, and is compared with this city's
        /// ID.
        /// </summary>
        public virtual bool isReligionHolyCity(ReligionType eIndex)
        {
            return game().getReligionHolyCity(eIndex) == getID();
        }

        /// <summary>
        /// Stops at the first religion whose holy city is this one.
        /// </summary>
        public virtual bool isReligionHolyCityAny()
        {
            for (ReligionType eReligion = 0; eReligion < infos().religionsNum(); eReligion++)
            {
                if (game().getReligionHolyCity(eReligion) == getID()) return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters. For a religion being lost, the city, player and game counts and the
        /// religion's own effect come off while isReligion still reads true. Both state-religion
        /// effects are lifted before the write and reapplied after, since they depend on whether
        /// the city holds the state religion. For a religion being gained, the same counts and
        /// effect go on after the write. Only one of the two branches runs per call because the
        /// value flips between them.
        /// </summary>
        public virtual void setReligion(ReligionType eIndex, bool bNewValue)
        {
            if (isReligion(eIndex) != bNewValue)
            {
                if (isReligion(eIndex))
                {
                    changeReligionCount(-1);

                    if (hasPlayer())
                    {
                        player().changeReligionCount(eIndex, -1);
                    }

                    game().changeReligionCount(eIndex, -1);

                    EffectCityType eEffectCity = infos().religion(eIndex).meEffectCity;
                    if (eEffectCity != EffectCityType.NONE)
                    {
                        changeEffectCityCount(eEffectCity, -1);
                    }
                }

                // If the changing religion is the state religion, this -1 call removes its effect
                // when it was held and does nothing when it was not, and the +1 call after the
                // write does the mirror; for any other religion the pair cancels out.
                resetReligionCityEffect(-1);
                resetReligionOpinionCityEffect(-1);

                updateLastData(DirtyType.mabReligion, mpCurrentData.mabReligion, ref mpLastUpdateData.mabReligion);
                mpCurrentData.mabReligion[(int)eIndex] = bNewValue;

                // Reapplied in the reverse order of removal, after the flag holds its new value.
                resetReligionOpinionCityEffect(1);
                resetReligionCityEffect(1);

                if (isReligion(eIndex))
                {
                    changeReligionCount(1);

                    if (hasPlayer())
                    {
                        player().changeReligionCount(eIndex, 1);
                    }

                    game().changeReligionCount(eIndex, 1);

                    EffectCityType eEffectCity = infos().religion(eIndex).meEffectCity;
                    if (eEffectCity != EffectCityType.NONE)
                    {
                        changeEffectCityCount(eEffectCity, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens when the city already holds the religion. A founded religion is simply
        /// added, crediting the spreading player's leader stat and firing the owner's spread event
        /// when bTriggerEvent is set. An unfounded religion is founded here instead, with this city
        /// as holy city and not as state religion.
        /// </summary>
        public virtual void spreadReligion(ReligionType eReligion, Player pSpreadPlayer = null, bool bTriggerEvent = true)
        {
            if (!isReligion(eReligion))
            {
                if (game().isReligionFounded(eReligion))
                {
                    setReligion(eReligion, true);

                    if (pSpreadPlayer != null)
                    {
                        pSpreadPlayer.incrementLeaderStat(infos().Globals.RELIGION_SPREAD_STAT);
                    }

                    if (bTriggerEvent)
                    {
                        if (hasPlayer())
                        {
                            player().doEventTrigger(infos().Globals.RELIGION_SPREAD_EVENTTRIGGER, this, eReligion);
                        }
                    }
                } 
                else
                {
                    foundReligion(eReligion, false, bTriggerEvent);
                }
            }
        }

        /// <summary>
        /// A holy city cannot lose its own religion, and a city cannot lose one it does not hold.
        /// </summary>
        public virtual bool canRemoveReligion(ReligionType eReligion)
        {
            return (isReligion(eReligion) && !isReligionHolyCity(eReligion));
        }

        /// <summary>
        /// Clears the flag through setReligion, which makes no change when the city lacks the
        /// religion, then fires the remove event for an owned city when bTriggerEvent is set.
        /// </summary>
        public virtual void removeReligion(ReligionType eReligion, bool bTriggerEvent = true)
        {
            setReligion(eReligion, false);

            if (hasPlayer() && bTriggerEvent)
            {
                player().doEventTrigger(infos().Globals.RELIGION_REMOVE_EVENTTRIGGER, this, eReligion);
            }
        }
        #endregion

        #region Connected
        /// <summary>
        /// Per-player flag for whether the city lies on that player's trade network;
        /// updateConnected recomputes it from the city tile.
        /// </summary>
        public virtual bool isConnectedPlayer(PlayerType eIndex)
        {
            return mpCurrentData.mabConnectedPlayer[(int)eIndex];
        }

        /// <summary>
        /// Connected to some player other than the owner.
        /// </summary>
        public virtual bool isConnectedForeign(PlayerType eIndex)
        {
            return (isConnectedPlayer(eIndex) && (getPlayer() != eIndex));
        }

        /// <summary>
        /// The owner's own connection; false for an ownerless city.
        /// </summary>
        public virtual bool isConnected()
        {
            if (hasPlayer())
            {
                return isConnectedPlayer(getPlayer());
            }

            return false;
        }

        /// <summary>
        /// Only the owner's flag moves the connected effect, adding one count on connect and
        /// removing one on disconnect, and updates the family opinion; a new connection also marks
        /// the owner's goals dirty. Flags for other players are stored without side effects.
        /// </summary>
        public virtual void setConnectedPlayer(PlayerType eIndex, bool bNewValue)
        {
            if (isConnectedPlayer(eIndex) != bNewValue)
            {
                updateLastData(DirtyType.mabConnectedPlayer, mpCurrentData.mabConnectedPlayer, ref mpLastUpdateData.mabConnectedPlayer);
                mpCurrentData.mabConnectedPlayer[(int)eIndex] = bNewValue;

                if (eIndex == getPlayer())
                {
                    EffectCityType eEffectCity = infos().Globals.CONNECTED_EFFECTCITY;

                    if (isConnectedPlayer(eIndex))
                    {
                        changeEffectCityCount(eEffectCity, 1);
                    }
                    else
                    {
                        changeEffectCityCount(eEffectCity, -1);
                    }
                }

                if (getPlayer() == eIndex)
                {
                    updateFamilyOpinion();

                    if (isConnectedPlayer(eIndex))
                    {
                        player().markDirtyGoals();
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the flag for each player on eTeam, or for every player when eTeam is NONE,
        /// from the city tile's trade network test for that player.
        /// </summary>
        public virtual void updateConnected(TeamType eTeam)
        {
            // The using declaration ends the profiler scope when the method returns.
            using var Profile = new UnityProfileScope($"{nameof(City)}.{nameof(updateConnected)}");

            Tile pCityTile = tile();

            for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
            {
                if (eTeam == TeamType.NONE || eTeam == game().player(eLoopPlayer).getTeam())
                {
                    setConnectedPlayer(eLoopPlayer, pCityTile.tradeNetworkTest(eLoopPlayer));
                }
            }
        }
        #endregion

        #region EventStoryOption
        /// <summary>
        /// Set of event options already taken for this city.
        /// </summary>
        protected virtual SetList<EventOptionType> getEventStoryOptions()
        {
            return mpCurrentData.mseEventStoryOption;
        }

        public virtual bool isEventStoryOption(EventOptionType eIndex)
        {
            return getEventStoryOptions().Contains(eIndex);
        }

        /// <summary>
        /// Options are only added, never removed, here; an option already present is skipped, so
        /// updateLastData is not called for it.
        /// </summary>
        public virtual void makeEventStoryOption(EventOptionType eIndex)
        {
            if (!isEventStoryOption(eIndex))
            {
                updateLastData(DirtyType.mseEventStoryOption, mpCurrentData.mseEventStoryOption, ref mpLastUpdateData.mseEventStoryOption);
                mpCurrentData.mseEventStoryOption.Add(eIndex);
            }
        }
        #endregion

        #region Family
        /// <summary>
        /// Family each player has set for this city, indexed by player; setFamily writes the
        /// current owner's entry.
        /// </summary>
        public virtual FamilyType getPlayerFamily(PlayerType eIndex)
        {
            return mpCurrentData.maePlayerFamily[(int)eIndex];
        }

        public virtual bool hasPlayerFamily(PlayerType eIndex)
        {
            return getPlayerFamily(eIndex) != FamilyType.NONE;
        }

        /// <summary>
        /// Tracked write only; the city's own family and its effects are handled by setFamily.
        /// </summary>
        public virtual void setPlayerFamily(PlayerType eIndex, FamilyType eNewValue)
        {
            if (getPlayerFamily(eIndex) != eNewValue)
            {
                updateLastData(DirtyType.maePlayerFamily, mpCurrentData.maePlayerFamily, ref mpLastUpdateData.maePlayerFamily);
                mpCurrentData.maePlayerFamily[(int)eIndex] = eNewValue;
            }
        }
        #endregion

        #region Culture
        /// <summary>
        /// Culture type kept per team, so each team that has held the city keeps its own culture.
        /// </summary>
        public virtual CultureType getTeamCulture(TeamType eIndex)
        {
            return mpCurrentData.maeTeamCulture[(int)eIndex];
        }

        /// <summary>
        /// NONE when no player has held the city; otherwise the last holder's team culture.
        /// </summary>
        public virtual CultureType getCulture()
        {
            if (getLastTeam() != TeamType.NONE)
            {
                return getTeamCulture(getLastTeam());
            }

            return CultureType.NONE;
        }

        public virtual InfoCulture teamCulture(TeamType eIndex)
        {
            return infos().culture(getTeamCulture(eIndex));
        }

        public virtual InfoCulture culture()
        {
            return teamCulture(getLastTeam());
        }

        /// <summary>
        /// The culture effect is lifted before the write and reapplied after. resetTeamCulture
        /// works on getCulture, the last team's culture, so the bracket only changes effects when
        /// eIndex is that team; for any other team the -1 and +1 cancel.
        /// </summary>
        public virtual void loadTeamCulture(TeamType eIndex, CultureType eNewValue)
        {
            if (getTeamCulture(eIndex) != eNewValue)
            {
                resetTeamCulture(-1);

                updateLastData(DirtyType.maeTeamCulture, mpCurrentData.maeTeamCulture, ref mpLastUpdateData.maeTeamCulture);
                mpCurrentData.maeTeamCulture[(int)eIndex] = eNewValue;

                resetTeamCulture(1);
            }
        }

        /// <summary>
        /// For the owner's team, goals are marked dirty and every achievement that counts cities of
        /// the new culture is awarded when the player has completed it. Victory is checked after
        /// every change, whatever the team.
        /// </summary>
        protected virtual void setTeamCulture(TeamType eIndex, CultureType eNewValue)
        {
            if (getTeamCulture(eIndex) != eNewValue)
            {
                loadTeamCulture(eIndex, eNewValue);
                
                if (getTeam() == eIndex)
                {
                    player().markDirtyGoals();

                    for (AchievementType eAchievement = 0; eAchievement < infos().achievementsNum(); eAchievement++)
                    {
                        // Indexes the achievement's counts by getCulture, the last team's culture,
                        // after the write above.
                        if (infos().achievement(eAchievement).maiCultureCount[(int)getCulture()] > 0)
                        {
                            if (player().isAchievementComplete(eAchievement))
                            {
                                game().doAchievement(eAchievement, player());
                            }
                        }
                    }
                }

                game().doVictory();
            }
        }

        /// <summary>
        /// Adds or removes the effect of the last team's culture; nothing happens for NONE or for a
        /// culture without an effect.
        /// </summary>
        protected virtual void resetTeamCulture(int iChange)
        {
            CultureType eCurrentCulture = getCulture();

            if (eCurrentCulture != CultureType.NONE)
            {
                EffectCityType eEffectCity = infos().culture(eCurrentCulture).meEffectCity;
                if (eEffectCity != EffectCityType.NONE)
                {
                    changeEffectCityCount(eEffectCity, iChange);
                }
            }
        }

        /// <summary>
        /// Raises the owner team's culture by one type; at the last type, culturesNum - 1, it adds
        /// a step instead so getLevel keeps rising. With 5 cultures and the team at culture 4, each
        /// growth raises the step from 0 to 1, then to 2. Then the culture event may fire, and
        /// every active city effect carrying a culture bonus grants that bonus to the owner.
        /// </summary>
        public virtual void growCulture(bool bTriggerEvent = true)
        {
            if ((int)(getTeamCulture(getTeam())) == ((int)infos().culturesNum() - 1))
            {
                setTeamCultureStep(getTeam(), getTeamCultureStep(getTeam()) + 1);
            }
            else
            {
                setTeamCulture(getTeam(), (CultureType)((int)getTeamCulture(getTeam()) + 1));
            }

            if (bTriggerEvent)
            {
                doCultureEvent();
            }

            // Runs after the culture change, so an effect added by the new culture already has a
            // count and its bonus is granted too.
            for (EffectCityType eEffectCity = 0; eEffectCity < infos().effectCitiesNum(); eEffectCity++)
            {
                if (getEffectCityCount(eEffectCity) > 0)
                {
                    BonusType eCultureBonus = infos().effectCity(eEffectCity).meCultureBonus;
                    if (eCultureBonus != BonusType.NONE)
                    {
                        // The builder comes from a pool and is disposed by the using block; a
                        // message is only sent and logged when the bonus wrote text into it.
                        using (TextBuilder pBuilder = TextBuilder.GetTextBuilder(TextManager))
                        {
                            player().doBonus(eCultureBonus, pBuilder, data3: this);

                            if (pBuilder.HasContent)
                            {
                                string sMessage = pBuilder.ProfiledToString();
                                // Help link tags are parsed when a parser instance exists;
                                // otherwise the text is used as built.
                                sMessage = HelpLinkParser.Instance?.ParseXmlHelpLinkTags(sMessage) ?? sMessage;

                                game().sendTileText(sMessage, getTileID(), getTeam());
                                // The same text goes to the city tile for the owner's team and
                                // into the owner's log as a city event.
                                player().pushLogData(TextManager.TEXT("TEXT_GAME_CITY_YIELD_FROM_CULTURE_EVENT", sMessage.TEXTVAR()), GameLogType.CITY_EVENT);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region TerritoryTiles
        /// <summary>
        /// Returns the stored set itself, so callers see later changes and must not change it while
        /// iterating over it.
        /// </summary>
        public virtual SetList<int> getTerritoryTiles()
        {
            return mpCurrentData.msiTerritoryTiles;
        }

        public virtual int getTerritoryTileCount()
        {
            return mpCurrentData.msiTerritoryTiles.Count;
        }

        /// <summary>
        /// Like the other tracked fields, updateLastData runs before the set changes.
        /// </summary>
        public virtual void addTerritoryTile(int iTileID)
        {
            updateLastData(DirtyType.msiTerritoryTiles, mpCurrentData.msiTerritoryTiles, ref mpLastUpdateData.msiTerritoryTiles);
            mpCurrentData.msiTerritoryTiles.Add(iTileID);
        }

        public virtual void removeTerritoryTile(int iTileID)
        {
            updateLastData(DirtyType.msiTerritoryTiles, mpCurrentData.msiTerritoryTiles, ref mpLastUpdateData.msiTerritoryTiles);
            mpCurrentData.msiTerritoryTiles.Remove(iTileID);
        }
        #endregion

        #region Build
        /// <summary>
        /// Stored queue; index 0 is the current build and the rest wait behind it.
        /// </summary>
        protected virtual List<CityQueueData> getBuildQueue()
        {
            return mpCurrentData.mllBuildQueue;
        }

        /// <summary>
        /// Null for any index outside 0 to count minus 1, including negatives.
        /// </summary>
        public virtual CityQueueData getBuildQueueNode(int iIndex)
        {
            if (getBuildCount() <= iIndex || iIndex < 0)
            {
                return null;
            }

            return getBuildQueue()[iIndex];
        }

        /// <summary>
        /// Null when the queue is empty or its head is a NONE build.
        /// </summary>
        public virtual CityQueueData getCurrentBuild()
        {
            if (hasBuild())
            {
                return getBuildQueueNode(0);
            }
            
            return null;
        }

        /// <summary>
        /// Callers compare this with the build globals without a null check.
        /// </summary>
        public virtual BuildType getCurrentBuildType()
        {
            CityQueueData pBuildQueue = getCurrentBuild();

            // With no current build this returns BuildType.NONE.
            return (pBuildQueue == null) ? BuildType.NONE : pBuildQueue.meBuild;
        }
        
        public virtual int getBuildCount()
        {
            return getBuildQueue().Count;
        }

        /// <summary>
        /// An empty queue and a head of type NONE both mean the city has no build.
        /// </summary>
        public virtual bool hasBuild()
        {
            if (getBuildCount() == 0)
            {
                return false;
            }
            else if (getBuildQueueNode(0).meBuild == BuildType.NONE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Idle means no build and no active auto build unlock.
        /// </summary>
        public virtual bool isIdle()
        {
            return !hasBuild() && !isAutoBuild();
        }

        /// <summary>
        /// Reads the current project's or unit's own no-hurry flag; any other build type returns
        /// false.
        /// </summary>
        public virtual bool isBuildNoHurry()
        {
            if (getCurrentBuildType() == infos().Globals.PROJECT_BUILD)
            {
                ProjectType eProject = (ProjectType)getCurrentBuild().miType;
                if (infos().project(eProject).mbNoHurry)
                {
                    return true;
                }
            }
            else if (getCurrentBuildType() == infos().Globals.UNIT_BUILD)
            {
                UnitType eUnit = (UnitType)getCurrentBuild().miType;
                if (infos().unit(eUnit).mbNoHurry)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Last build to finish, stored by doTurn and cleared at the start of the next doTurn.
        /// </summary>
        public virtual CityQueueData getCompletedBuild()
        {
            return mpCurrentData.mLastCompletedBuild;
        }

	    /// <summary>
	    /// A stored node of type NONE means no completed build.
	    /// </summary>
	    public bool hasCompletedBuild()
        {
            return mpCurrentData.mLastCompletedBuild.meBuild != BuildType.NONE;
        }

        /// <summary>
        /// Stores the node passed in, which doTurn has already taken out of the queue.
        /// </summary>
        public virtual void setCompletedBuild(CityQueueData pBuild)
        {
            updateLastData(DirtyType.mLastCompletedBuild, mpCurrentData.mLastCompletedBuild, ref mpLastUpdateData.mLastCompletedBuild);
            mpCurrentData.mLastCompletedBuild = pBuild;
        }

        /// <summary>
        /// Clears the stored node in place rather than replacing it with a new one.
        /// </summary>
        public virtual void clearCompletedBuild()
        {
            updateLastData(DirtyType.mLastCompletedBuild, mpCurrentData.mLastCompletedBuild, ref mpLastUpdateData.mLastCompletedBuild);
            mpCurrentData.mLastCompletedBuild.Clear();
        }

        /// <summary>
        /// A unit is built from its own production yield; every other build uses civics.
        /// </summary>
        public virtual YieldType getBuildYieldType(BuildType eBuild, int iType)
        {
            if (eBuild == infos().Globals.UNIT_BUILD)
            {
                return infos().unit((UnitType)iType).meProductionType;
            }

            return infos().Globals.CIVICS_YIELD;
        }

        public virtual YieldType getBuildYieldType(CityQueueData pQueueInfo)
        {
            return getBuildYieldType(pQueueInfo.meBuild, pQueueInfo.miType);
        }

        /// <summary>
        /// Counts queue nodes that match the predicate, the current build included.
        /// </summary>
        public virtual int countBuilds(Predicate<CityQueueData> predicate)
        {
            int iTotal = 0;
            foreach (CityQueueData pBuild in getBuildQueue())
            {
                if (predicate(pBuild))
                {
                    iTotal++;
                }
            }

            return iTotal;
        }

        /// <summary>
        /// Counts queued nodes of this unit, the current build included, matching both the build
        /// type and miType.
        /// </summary>
        public virtual int countUnitBuilds(UnitType eUnit)
        {
            int iTotal = 0;
            foreach (CityQueueData pBuild in getBuildQueue())
            {
                if (pBuild.meBuild == infos().Globals.UNIT_BUILD && pBuild.miType == (int)eUnit)
                {
                    iTotal++;
                }
            }

            return iTotal;
        }

        public virtual int countProjectBuilds(ProjectType eProject)
        {
            int iTotal = 0;
            foreach (CityQueueData pBuild in getBuildQueue())
            {
                if (pBuild.meBuild == infos().Globals.PROJECT_BUILD && pBuild.miType == (int)eProject)
                {
                    iTotal++;
                }
            }

            return iTotal;
        }

        /// <summary>
        /// Cost in whole units: projects use their civics cost, specialists a cost from the player
        /// for the improvement on the tile whose ID is in miData, units the player's unit cost. Any
        /// other build type costs 0.
        /// </summary>
        public virtual int getBuildThresholdWhole(CityQueueData pQueueInfo)
        {
            if (pQueueInfo.meBuild == infos().Globals.PROJECT_BUILD)
            {
                return infos().project((ProjectType)pQueueInfo.miType).miCivics;
            }
            else if (pQueueInfo.meBuild == infos().Globals.SPECIALIST_BUILD)
            {
                return player().getSpecialistBuildCost((SpecialistType)pQueueInfo.miType, this, game().tile(pQueueInfo.miData).getImprovement());
            }
            else if (pQueueInfo.meBuild == infos().Globals.UNIT_BUILD)
            {
                return player().getUnitBuildCost((UnitType)pQueueInfo.miType, this);
            }

            return 0;
        }

        /// <summary>
        /// Thresholds and progress are kept in tenths, so a whole cost of 40 becomes 400.
        /// </summary>
        public virtual int getBuildThreshold(CityQueueData pQueueInfo)
        {
            return getBuildThresholdWhole(pQueueInfo) * 10;
        }

        /// <summary>
        /// Progress still needed, in tenths; negative once progress has passed the threshold.
        /// </summary>
        public virtual int getBuildDiff(CityQueueData pQueueInfo)
        {
            return getBuildThreshold(pQueueInfo) - getBuildProgress(pQueueInfo);
        }

        /// <summary>
        /// Whole units still needed, floored at 0: a diff of 125 tenths gives 12, a diff of -30
        /// gives 0 because -3 is raised to 0.
        /// </summary>
        public virtual int getBuildDiffWholePositive(CityQueueData pQueueInfo)
        {
            return Math.Max(0, getBuildDiff(pQueueInfo) / 10);
        }

        /// <summary>
        /// The build's yield, with the unit train modifiers added for unit builds, as computed by
        /// getYield.
        /// </summary>
        public virtual int getBuildRate(BuildType eBuild, int iType)
        {
            return getYield(getBuildYieldType(eBuild, iType), eBuild, iType);
        }

        /// <summary>
        /// The helper gets the whole threshold, the stored progress and the build rate.
        /// </summary>
        public virtual int getBuildTurnsLeft(CityQueueData pQueueInfo)
        {
            return infos().Helpers.turnsLeft(getBuildThresholdWhole(pQueueInfo), getBuildProgress(pQueueInfo), getBuildRate(pQueueInfo.meBuild, pQueueInfo.miType));
        }

        /// <summary>
        /// Progress lives inside the queue node, so the change is tracked under the whole queue.
        /// </summary>
        protected virtual void setBuildProgress(CityQueueData pQueueInfo, int iNewValue)
        {
            if (pQueueInfo.miProgress != iNewValue)
            {
                updateLastData(DirtyType.mllBuildQueue, mpCurrentData.mllBuildQueue, ref mpLastUpdateData.mllBuildQueue);
                pQueueInfo.miProgress = iNewValue;
            }
        }

        protected virtual void setCurrentBuildProgress(int iNewValue)
        {
            setBuildProgress(getCurrentBuild(), iNewValue);
        }
        
        /// <summary>
        /// Needs a current build, since it reads miProgress from getCurrentBuild.
        /// </summary>
        public virtual void changeCurrentBuildProgress(int iChange)
        {
            setCurrentBuildProgress(getCurrentBuild().miProgress + iChange);
        }

        /// <summary>
        /// Appends the node; with bFirst it is then moved from the end to index 0, pushing every
        /// other node back by one.
        /// </summary>
        protected virtual void pushBuildQueue(CityQueueData buildInfo, bool bFirst = false)
        {
            updateLastData(DirtyType.mllBuildQueue, mpCurrentData.mllBuildQueue, ref mpLastUpdateData.mllBuildQueue);
            getBuildQueue().Add(buildInfo);
            
            if (bFirst)
            {
                moveBuildQueue(0, getBuildCount() - 1);
            }
        }

        /// <summary>
        /// The unit's cost for each yield is collected into a scoped dictionary from
        /// CollectionCache, and the queue node is made inside the scope while that dictionary is
        /// live. Units are always queued at the front.
        /// </summary>
        protected virtual void pushBuildUnit(UnitType eUnit)
        {
            using (var yieldCostScope = CollectionCache.GetDictionaryScoped<YieldType, int>())
            {
                player().getUnitYieldCost(eUnit, this, yieldCostScope.Value);
                pushBuildQueue(new CityQueueData(infos().Globals.UNIT_BUILD, (int)eUnit, -1, 0, false, yieldCostScope.Value), true);
            }
        }

        /// <summary>
        /// Same pattern as pushBuildUnit, with the project's yield costs, and the project also goes
        /// to the front.
        /// </summary>
        public virtual void pushBuildProjectFirst(ProjectType eProject)
        {
            using (var yieldCostScope = CollectionCache.GetDictionaryScoped<YieldType, int>())
            {
                player().getProjectYieldCost(eProject, this, yieldCostScope.Value);

                pushBuildQueue(new CityQueueData(infos().Globals.PROJECT_BUILD, (int)eProject, -1, 0, false, yieldCostScope.Value), true);
            }
        }

        /// <summary>
        /// Needs a non-empty queue, as List.RemoveAt(0) throws on an empty one; doTurn keeps its
        /// own reference to the node it pops.
        /// </summary>
        protected virtual void popBuildQueue()
        {
            updateLastData(DirtyType.mllBuildQueue, mpCurrentData.mllBuildQueue, ref mpLastUpdateData.mllBuildQueue);
            getBuildQueue().RemoveAt(0);
        }
        #endregion

        #region Identity
        /// <summary>
        /// Read from the game on each use.
        /// </summary>
        protected virtual Text.TextManager TextManager => game().textManager();

        /// <summary>
        /// Server side setup: the city is founded on pTile for ePlayer (or for eTribe when the
        /// player is NONE), with its family and name. The founding turn is the current turn.
        /// </summary>
        public virtual void init(Game pGame, int iID, Tile pTile, PlayerType ePlayer, TribeType eTribe, FamilyType eFamily, CityNameType eName)
        {
            mpGame = pGame;
            miID = iID;

            // Both the current and the last-update copies are built the same way before any
            // tracked write happens.
            mpCurrentData = new NetworkData(infos(), pTile.getID(), ePlayer, pGame);
            mpLastUpdateData = new NetworkData(infos(), pTile.getID(), ePlayer, pGame);
            makeDirty(DirtyType.FIRST);

            // The founding turn, tribe, name and both first and last player are written directly,
            // not through tracked setters.
            mpCurrentData.miFoundedTurn = game().getTurn();
            mpCurrentData.meTribe = eTribe;
            mpCurrentData.meName = eName;
            mpCurrentData.meFirstPlayer = ePlayer;
            mpCurrentData.meLastPlayer = ePlayer;

            // setFamily runs once the data exists, because it applies luxury effects and writes
            // through tracked setters.
            if (eFamily != FamilyType.NONE)
            {
                setFamily(eFamily);
            }
        }

        /// <summary>
        /// Client side setup: the data is filled afterwards from the network stream.
        /// </summary>
        public virtual void initClient(Game pGame, bool bLastData)
        {
            mpGame = pGame;
            // Tile -1 and no player until the stream fills the data; without bLastData no
            // last-update copy is made.
            mpCurrentData = new NetworkData(pGame.infos(), -1, PlayerType.NONE, pGame);

            if (bLastData)
            {
                mpLastUpdateData = new NetworkData(pGame.infos(), -1, PlayerType.NONE, pGame);
            }
        }

        public virtual int getID()
        {
            return miID;
        }

        public virtual int getTileID()
        {
            return mpCurrentData.miTileID;
        }

        public virtual Tile tile()
        {
            return game().tile(getTileID());
        }

        public virtual int getFoundedTurn()
        {
            return mpCurrentData.miFoundedTurn;
        }

        public virtual CityNameType getNameType()
        {
            return mpCurrentData.meName;
        }

        /// <summary>
        /// A custom name wins over the name type. Without either the name is empty.
        /// </summary>
        public virtual string getName()
        {
            // A custom name takes precedence; an empty string counts as no custom name.
            if (!string.IsNullOrEmpty(mpCurrentData.mzName))
            {
                return mpCurrentData.mzName;
            }

            if (getNameType() != CityNameType.NONE)
            {
                return TextManager.TEXT(infos().cityName(getNameType()).meName);
            }

            return "";
        }

        public virtual PlayerType getPlayer()
        {
            return mpCurrentData.mePlayer;
        }

        public virtual bool hasPlayer()
        {
            return getPlayer() != PlayerType.NONE;
        }

        /// <summary>
        /// Null when no player holds the city.
        /// </summary>
        public virtual Player player()
        {
            return (hasPlayer()) ? game().player(getPlayer()) : null;
        }

        /// <summary>
        /// NONE for an ownerless city.
        /// </summary>
        public virtual TeamType getTeam()
        {
            return (hasPlayer()) ? player().getTeam() : TeamType.NONE;
        }

        /// <summary>
        /// The founding player, set in init.
        /// </summary>
        public virtual PlayerType getFirstPlayer()
        {
            return mpCurrentData.meFirstPlayer;
        }

        /// <summary>
        /// Starts as the founding player in init.
        /// </summary>
        public virtual PlayerType getLastPlayer()
        {
            return mpCurrentData.meLastPlayer;
        }

        /// <summary>
        /// The team of the last player to hold the city. It stays set while a tribe holds it.
        /// </summary>
        public virtual TeamType getLastTeam()
        {
            // NONE when no player has ever held the city.
            if (getLastPlayer() != PlayerType.NONE)
            {
                return game().player(getLastPlayer()).getTeam();
            }

            return TeamType.NONE;
        }

        public virtual TribeType getTribe()
        {
            return mpCurrentData.meTribe;
        }

        /// <summary>
        /// A city is a tribe city whenever its tribe is set.
        /// </summary>
        public virtual bool isTribe()
        {
            return getTribe() != TribeType.NONE;
        }

        public virtual Tribe tribe()
        {
            return (isTribe()) ? game().tribe(getTribe()) : null;
        }

        public virtual InfoTribe tribeInfo()
        {
            return infos().tribe(getTribe());
        }

        public virtual NationType getNation()
        {
            return (hasPlayer()) ? player().getNation() : NationType.NONE;
        }

        /// <summary>
        /// The nation of the player who founded the city, or null when a tribe founded it.
        /// </summary>
        public virtual InfoNation firstNation()
        {
            if (getFirstPlayer() == PlayerType.NONE)
            {
                return null;
            }

            // A founder without a nation also gives null.
            NationType eNation = game().player(getFirstPlayer()).getNation();
            return (eNation != NationType.NONE) ? infos().nation(eNation) : null;
        }

        /// <summary>
        /// Capital status is decided by the player's stored capital city ID, not by anything stored
        /// on the city.
        /// </summary>
        public virtual bool isCapital()
        {
            return hasPlayer() && (player().getCapitalCityID() == getID());
        }

        public virtual FamilyType getFamily()
        {
            return mpCurrentData.meFamily;
        }

        public virtual bool hasFamily()
        {
            return getFamily() != FamilyType.NONE;
        }

        /// <summary>
        /// The family class is found through the game's mapping from family to class.
        /// </summary>
        public virtual InfoFamilyClass familyClass()
        {
            return infos().familyClass(game().getFamilyClass(getFamily()));
        }

        /// <summary>
        /// The family luxury effects depend on the family, so they are bracketed around the
        /// change (see resetLuxury).
        /// </summary>
        public virtual void setFamily(FamilyType eNewValue)
        {
            // Tracked write placed between removing and reapplying every luxury effect, since the
            // family class picks each luxury's extra effect.
            if (getFamily() != eNewValue)
            {
                resetLuxuryAll(-1);
                updateLastData(DirtyType.meFamily, mpCurrentData.meFamily, ref mpLastUpdateData.meFamily);
                mpCurrentData.meFamily = eNewValue;
                resetLuxuryAll(1);

                // The owner's per-player family entry follows the city family.
                if (hasPlayer())
                {
                    setPlayerFamily(getPlayer(), eNewValue);
                }

                updateFamilyOpinion();
            }
        }

        /// <summary>
        /// The family's opinion needs both an owner and a family.
        /// </summary>
        public virtual bool hasFamilyOpinion()
        {
            return hasPlayer() && hasFamily();
        }

        /// <summary>
        /// NONE when the city lacks an owner or a family.
        /// </summary>
        public virtual OpinionFamilyType getFamilyOpinion()
        {
            return (hasFamilyOpinion()) ? player().getFamilyOpinion(getFamily()) : OpinionFamilyType.NONE;
        }

        /// <summary>
        /// The family's opinion of the player counts this city (its connection, discontent and
        /// governor), so the player recomputes it.
        /// </summary>
        public virtual void updateFamilyOpinion()
        {
            if (hasFamilyOpinion())
            {
                player().updateFamilyOpinion(getFamily());
            }
        }

        /// <summary>
        /// Owned cities use the player's colors as seen by the active player; tribe cities use
        /// their team color's player color, the same value for primary and secondary.
        /// </summary>
        public virtual PlayerColorType getPrimaryPlayerColor(Player pActivePlayer)
        {
            if (hasPlayer())
            {
                return player().getPrimaryPlayerColor(pActivePlayer);
            }
            else if (isTribe())
            {
                return infos().teamColor(tribeInfo().meTeamColor).meTeamPlayerColor;
            }

            return PlayerColorType.NONE;
        }

        public virtual PlayerColorType getSecondaryPlayerColor(Player pActivePlayer)
        {
            if (hasPlayer())
            {
                return player().getSecondaryPlayerColor(pActivePlayer);
            }
            else if (isTribe())
            {
                return infos().teamColor(tribeInfo().meTeamColor).meTeamPlayerColor;
            }

            return PlayerColorType.NONE;
        }

        /// <summary>
        /// Family cities draw their border in the family class pattern; others use the plain one.
        /// </summary>
        public virtual BorderPatternType getBorderPattern(Player pActivePlayer)
        {
            if (hasPlayer() && hasFamily())
            {
                return familyClass().meBorderPattern;
            }

            return 0;
        }

        /// <summary>
        /// Trade network of the city tile for the owner's team.
        /// </summary>
        public virtual int getTradeNetwork()
        {
            return tile().getTradeNetwork(getTeam());
        }

        /// <summary>
        /// True when the city was raided fewer than iMinTurns turns ago: raided on turn 10, this is
        /// true on turn 12 with iMinTurns 3 (2 &lt; 3) and false on turn 13. A raided turn of -1
        /// means never raided.
        /// </summary>
        public virtual bool isRaidedMinTurns(int iMinTurns)
        {
            return (mpCurrentData.miRaidedTurn != -1) && ((game().getTurn() - mpCurrentData.miRaidedTurn) < iMinTurns);
        }
        #endregion

        #region EffectCity
        public virtual DictionaryList<EffectCityType, int> getEffectCityCounts()
        {
            return mpCurrentData.mdEffectCityCounts;
        }

        /// <summary>
        /// Missing entries count as 0.
        /// </summary>
        public virtual int getEffectCityCount(EffectCityType eIndex)
        {
            return (getEffectCityCounts().TryGetValue(eIndex, out int iValue)) ? iValue : 0;
        }

        /// <summary>
        /// An entry that falls to 0 is removed, so only active effects are iterated. The effect's
        /// unlocks and modifiers are applied with the count.
        /// </summary>
        public virtual void changeEffectCityCount(EffectCityType eIndex, int iChange)
        {
            if (iChange != 0)
            {
                // Computed before updateLastData and the write, from the count as it stood.
                int iNewValue = getEffectCityCount(eIndex) + iChange;

                updateLastData(DirtyType.mdEffectCityCounts, mpCurrentData.mdEffectCityCounts, ref mpLastUpdateData.mdEffectCityCounts);
                if (iNewValue == 0)
                {
                    mpCurrentData.mdEffectCityCounts.Remove(eIndex);
                }
                else
                {
                    mpCurrentData.mdEffectCityCounts[eIndex] = iNewValue;
                }

                // Each flag the effect carries moves its unlock counter by iChange, so an unlock
                // stays on while any source remains: two sources give 2, and removing one leaves
                // 1, still on.
                InfoEffectCity pEffectCity = infos().effectCity(eIndex);

                if (pEffectCity.mbAutoBuild) changeCount(DirtyType.miAutoBuildUnlock, ref mpCurrentData.miAutoBuildUnlock, ref mpLastUpdateData.miAutoBuildUnlock, iChange);
                if (pEffectCity.mbNoHurry) changeCount(DirtyType.miNoHurryUnlock, ref mpCurrentData.miNoHurryUnlock, ref mpLastUpdateData.miNoHurryUnlock, iChange);
                if (pEffectCity.mbHurryCivics) changeCount(DirtyType.miHurryCivicsUnlock, ref mpCurrentData.miHurryCivicsUnlock, ref mpLastUpdateData.miHurryCivicsUnlock, iChange);
                if (pEffectCity.mbHurryTraining) changeCount(DirtyType.miHurryTrainingUnlock, ref mpCurrentData.miHurryTrainingUnlock, ref mpLastUpdateData.miHurryTrainingUnlock, iChange);
                if (pEffectCity.mbHurryMoney) changeCount(DirtyType.miHurryMoneyUnlock, ref mpCurrentData.miHurryMoneyUnlock, ref mpLastUpdateData.miHurryMoneyUnlock, iChange);
                if (pEffectCity.mbHurryOrders) changeCount(DirtyType.miHurryOrdersUnlock, ref mpCurrentData.miHurryOrdersUnlock, ref mpLastUpdateData.miHurryOrdersUnlock, iChange);
                if (pEffectCity.mbHurryPopulation) changeCount(DirtyType.miHurryPopulationUnlock, ref mpCurrentData.miHurryPopulationUnlock, ref mpLastUpdateData.miHurryPopulationUnlock, iChange);
                if (pEffectCity.mbEnablesGovernor) changeCount(DirtyType.miEnablesGovernorUnlock, ref mpCurrentData.miEnablesGovernorUnlock, ref mpLastUpdateData.miEnablesGovernorUnlock, iChange);
                if (pEffectCity.mbAlwaysConnected) changeCount(DirtyType.miAlwaysConnectedUnlock, ref mpCurrentData.miAlwaysConnectedUnlock, ref mpLastUpdateData.miAlwaysConnectedUnlock, iChange);
                if (pEffectCity.mbBuyTile) changeCount(DirtyType.miBuyTileUnlock, ref mpCurrentData.miBuyTileUnlock, ref mpLastUpdateData.miBuyTileUnlock, iChange);
                // Strength and hurry discontent modifiers add the effect's value times iChange: an
                // effect of 10 applied twice adds 20, and removing both takes the 20 back off.
                changeCount(DirtyType.miStrengthModifier, ref mpCurrentData.miStrengthModifier, ref mpLastUpdateData.miStrengthModifier, pEffectCity.miStrengthModifier * iChange);
                changeCount(DirtyType.miHurryDiscontentModifier, ref mpCurrentData.miHurryDiscontentModifier, ref mpLastUpdateData.miHurryDiscontentModifier, pEffectCity.miHurryDiscontentModifier * iChange);

                // Yield modifiers move the same way, only for yields the effect changes, so
                // untouched yields skip the tracking call.
                for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
                {
                    int iModifier = pEffectCity.maiYieldModifier[(int)eYield];
                    if (iModifier != 0)
                    {
                        updateLastData(DirtyType.maiYieldModifier, mpCurrentData.maiYieldModifier, ref mpLastUpdateData.maiYieldModifier);
                        mpCurrentData.maiYieldModifier[(int)eYield] += iModifier * iChange;
                    }
                }
            }
        }

        /// <summary>
        /// Shared tracked add for int fields passed by reference; a zero change skips
        /// updateLastData.
        /// </summary>
        protected virtual void changeCount(DirtyType eDirty, ref int iValue, ref int iLastValue, int iChange)
        {
            if (iChange != 0)
            {
                updateLastData(eDirty, iValue, ref iLastValue);
                iValue += iChange;
            }
        }

        /// <summary>
        /// Every effect that depends on the city's owner or territory is removed (-1) or applied
        /// (+1). The callers bracket an ownership or territory change with the two calls.
        /// </summary>
        public virtual void resetAllCityEffect(int iChange)
        {
            resetLuxuryAll(iChange);
            resetTeamCulture(iChange);
            resetReligionCityEffect(iChange);
            resetReligionOpinionCityEffect(iChange);

            // Connection and capital effects move only while true, so the -1 call must come before
            // the owner or capital changes, because isConnected and isCapital read the current
            // owner.
            if (isConnected())
            {
                changeEffectCityCount(infos().Globals.CONNECTED_EFFECTCITY, iChange);
            }
            if (isCapital())
            {
                changeEffectCityCount(infos().Globals.CAPITAL_EFFECTCITY, iChange);
            }
        }

        /// <summary>
        /// The state religion effect applies while the city holds the owner's state religion.
        /// </summary>
        protected virtual void resetReligionCityEffect(int iChange)
        {
            if (hasPlayer() && player().hasStateReligion())
            {
                // Both state-religion effects require the city to hold the owner's state religion.
                ReligionType eStateReligion = player().getStateReligion();
                if (isReligion(eStateReligion))
                {
                    EffectCityType eEffectCity = infos().religion(eStateReligion).meStateEffectCity;
                    if (eEffectCity != EffectCityType.NONE)
                    {
                        changeEffectCityCount(eEffectCity, iChange);
                    }
                }
            }
        }

        /// <summary>
        /// The effect of the state religion's opinion of the player applies while the city holds
        /// that religion.
        /// </summary>
        protected virtual void resetReligionOpinionCityEffect(int iChange)
        {
            if (hasPlayer() && player().hasStateReligion())
            {
                ReligionType eStateReligion = player().getStateReligion();
                if (isReligion(eStateReligion))
                {
                    // The effect is picked by the player's current opinion of the state religion;
                    // a -1 call made after that opinion changes would remove a different effect
                    // from the one that was added.
                    EffectCityType eEffectCity = infos().opinionReligion(player().getReligionOpinion(eStateReligion)).meEffectCity;
                    if (eEffectCity != EffectCityType.NONE)
                    {
                        changeEffectCityCount(eEffectCity, iChange);
                    }
                }
            }
        }

        /// <summary>
        /// The owner's religion opinions count the religions of its cities, so they are
        /// recomputed.
        /// </summary>
        public virtual void updateReligionOpinionAll()
        {
            if (hasPlayer())
            {
                player().updateReligionOpinionAll();
            }
        }
        #endregion

        #region Counts
        /// <summary>
        /// Citizens, without specialists; getPopulation adds those.
        /// </summary>
        public virtual int getCitizens()
        {
            return mpCurrentData.miCitizens;
        }

        /// <summary>
        /// Population is citizens plus specialists.
        /// </summary>
        public virtual int getPopulation()
        {
            return getCitizens() + getSpecialistCount();
        }

        public virtual int getUrbanTiles()
        {
            return mpCurrentData.miUrbanTiles;
        }

        /// <summary>
        /// Tracked add; the count feeds citizensNeedingUrbanTiles.
        /// </summary>
        public virtual void changeUrbanTiles(int iChange)
        {
            changeCount(DirtyType.miUrbanTiles, ref mpCurrentData.miUrbanTiles, ref mpLastUpdateData.miUrbanTiles, iChange);
        }

        /// <summary>
        /// Citizens live on the urban tiles that no urban specialist holds. This is how many
        /// citizens have no such tile.
        /// </summary>
        public virtual int citizensNeedingUrbanTiles()
        {
            // With 5 citizens, 6 urban tiles and 3 urban specialists, 3 tiles are free, so 2
            // citizens need one; with 2 citizens the result is 0.
            return Math.Max(0, getCitizens() - (getUrbanTiles() - getUrbanSpecialistCount()));
        }

        public virtual void changeSaltWaterTiles(int iChange)
        {
            changeCount(DirtyType.miSaltWaterTiles, ref mpCurrentData.miSaltWaterTiles, ref mpLastUpdateData.miSaltWaterTiles, iChange);
        }

        public virtual int getSpecialistCount()
        {
            return mpCurrentData.miSpecialistCount;
        }

        public virtual int getUrbanSpecialistCount()
        {
            return mpCurrentData.miUrbanSpecialistCount;
        }

        /// <summary>
        /// A specialist on a territory tile counts here, in the urban count when its class is
        /// urban, and gives its effect to the city.
        /// </summary>
        public virtual void changeSpecialist(SpecialistType eSpecialist, int iChange)
        {
            // Every specialist counts, urban or not; the urban count and the effect depend on the
            // specialist's info.
            changeCount(DirtyType.miSpecialistCount, ref mpCurrentData.miSpecialistCount, ref mpLastUpdateData.miSpecialistCount, iChange);

            InfoSpecialist pSpecialist = infos().specialist(eSpecialist);
            if (pSpecialist.mbUrban)
            {
                changeCount(DirtyType.miUrbanSpecialistCount, ref mpCurrentData.miUrbanSpecialistCount, ref mpLastUpdateData.miUrbanSpecialistCount, iChange);
            }

            if (pSpecialist.meEffectCity != EffectCityType.NONE)
            {
                // A specialist's effect counts once per specialist, so two of the same kind give a
                // count of 2.
                changeEffectCityCount(pSpecialist.meEffectCity, iChange);
            }
        }

        public virtual int getMilitaryUnitCount()
        {
            return mpCurrentData.miMilitaryUnitCount;
        }

        public virtual int getMilitaryUnitFamilyCount(FamilyType eIndex)
        {
            return mpCurrentData.maiMilitaryUnitFamilyCount[(int)eIndex];
        }

        /// <summary>
        /// Number of religions held, kept by setReligion.
        /// </summary>
        public virtual int getReligionCount()
        {
            return mpCurrentData.miReligionCount;
        }

        protected virtual void changeReligionCount(int iChange)
        {
            changeCount(DirtyType.miReligionCount, ref mpCurrentData.miReligionCount, ref mpLastUpdateData.miReligionCount, iChange);
        }

        /// <summary>
        /// The religions here other than the owner's state religion.
        /// </summary>
        public virtual int getReligionNonStateCount()
        {
            // With 3 religions, one of them the state religion, this gives 2.
            int iCount = getReligionCount();

            if (hasPlayer() && player().hasStateReligion() && isReligion(player().getStateReligion()))
            {
                iCount--;
            }

            return iCount;
        }

        public virtual int getProjectCount(ProjectType eIndex)
        {
            return mpCurrentData.maiProjectCount[(int)eIndex];
        }

        public virtual int getStrengthModifier()
        {
            return mpCurrentData.miStrengthModifier;
        }

        /// <summary>
        /// The base strength plus the population share, raised by the city's strength modifier.
        /// </summary>
        public virtual int strength()
        {
            // A population of 4 adds 4 times CITY_STRENGTH_PER to CITY_STRENGTH_BASE, then
            // utils().modify applies the city's strength modifier.
            int iStrength = infos().Globals.CITY_STRENGTH_BASE + (getPopulation() * infos().Globals.CITY_STRENGTH_PER);
            return infos().utils().modify(iStrength, getStrengthModifier(), false);
        }

        public virtual int getHPMax()
        {
            // Max HP is the global base plus a per-city extra.
            return infos().Globals.CITY_HP + mpCurrentData.miHPMaxExtra;
        }

        public virtual int getDamage()
        {
            return mpCurrentData.miDamage;
        }

        public virtual int getHP()
        {
            // Reaches 0 when damage equals max HP, the most changeDamage allows.
            return getHPMax() - getDamage();
        }

        /// <summary>
        /// The price of buying pTile: the base cost, raised by each tile bought before.
        /// </summary>
        public virtual int getBuyTileCost(Tile pTile)
        {
            // Each earlier purchase adds BUY_TILE_COST_PER to the base, and the sum is multiplied
            // by the tile's distance from the city: with two earlier purchases and a tile 3 away
            // the price is 3 times (BUY_TILE_COST + 2 * BUY_TILE_COST_PER).
            int iCost = infos().Globals.BUY_TILE_COST + (mpCurrentData.miBuyTileCount * infos().Globals.BUY_TILE_COST_PER);
            return iCost * (pTile.distanceTile(tile()));
        }
        #endregion

        #region Yield
        public virtual int getYieldProgress(YieldType eIndex)
        {
            return mpCurrentData.maiYieldProgress[(int)eIndex];
        }

        /// <summary>
        /// Direct tracked write with no level check; changeYieldProgress is what turns discontent
        /// progress into levels.
        /// </summary>
        public virtual void setYieldProgress(YieldType eIndex, int iNewValue)
        {
            if (getYieldProgress(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiYieldProgress, mpCurrentData.maiYieldProgress, ref mpLastUpdateData.maiYieldProgress);
                mpCurrentData.maiYieldProgress[(int)eIndex] = iNewValue;
            }
        }

        /// <summary>
        /// With bCheckLevel, discontent progress that reaches the level threshold raises the
        /// discontent level and carries the rest over.
        /// </summary>
        public virtual void changeYieldProgress(YieldType eIndex, int iChange, bool bCheckLevel = true)
        {
            setYieldProgress(eIndex, getYieldProgress(eIndex) + iChange);

            if (bCheckLevel && eIndex == infos().Globals.DISCONTENT_YIELD)
            {
                // The threshold depends on the level, so it is read again after each new level.
                // With 0 progress, a change of 250 and thresholds of 100 at level 0 and 120 at
                // level 1, progress goes 250 to 150 at level 1, then 150 to 30 at level 2, and
                // stops once 30 is under the level 2 threshold. A threshold of 0 or less ends the
                // loop.
                int iThreshold = infos().Helpers.getDiscontentLevelThreshold(getDiscontentLevel());
                while (iThreshold > 0 && getYieldProgress(eIndex) >= iThreshold)
                {
                    setYieldProgress(eIndex, getYieldProgress(eIndex) - iThreshold);
                    changeDiscontentLevel(1);
                    iThreshold = infos().Helpers.getDiscontentLevelThreshold(getDiscontentLevel());
                }
            }
        }

        public virtual int getYieldModifier(YieldType eIndex)
        {
            return mpCurrentData.maiYieldModifier[(int)eIndex];
        }

        /// <summary>
        /// The city's rate of a yield in tenths: every active effect's rate times its count, plus
        /// the defending rate. With bModified the city's yield modifier and the discontent
        /// modifier are applied.
        /// </summary>
        public virtual int calculateCurrentYield(YieldType eYield, bool bModified = true)
        {
            int iYield = 0;

            foreach (KeyValuePair<EffectCityType, int> kEffectCityCount in getEffectCityCounts())
            {
                // An effect giving 20 tenths of the yield that is active twice adds 40.
                iYield += (getEffectCityYieldRate(kEffectCityCount.Key, eYield) * kEffectCityCount.Value);
            }

            // The defending rate is added before modifiers, so they apply to it too.
            iYield += calculateYieldRateDefending(eYield);

            if (bModified)
            {
                // The city's yield modifier and the discontent modifier are summed and applied in
                // one call.
                iYield = infos().utils().modify(iYield, getYieldModifier(eYield) + getDiscontentLevelYieldModifier(eYield), false);
            }

            return iYield;
        }

        /// <summary>
        /// The rate spent on a build: the current yield, raised by the city's train modifiers when
        /// the build is a unit (iType is the unit type).
        /// </summary>
        public virtual int getYield(YieldType eYield, BuildType eBuild, int iType)
        {
            // Modifiers for the unit type and for each of its traits add up and apply once: 10 for
            // the unit and 5 for one trait give 15.
            int iModifier = 0;

            if (eBuild == infos().Globals.UNIT_BUILD)
            {
                UnitType eUnit = (UnitType)iType;
                iModifier += mpCurrentData.maiUnitTrainModifier[(int)eUnit];

                foreach (UnitTraitType eTrait in infos().unit(eUnit).maeUnitTrait)
                {
                    iModifier += mpCurrentData.maiUnitTraitTrainModifier[(int)eTrait];
                }
            }

            return infos().utils().modify(calculateCurrentYield(eYield), iModifier, false);
        }
        #endregion

        #region Build
        public virtual int getBuildProgress(CityQueueData pQueueInfo)
        {
            // Progress in tenths, stored on the queue node.
            return pQueueInfo.miProgress;
        }

        public virtual bool isAutoBuild()
        {
            // Any active effect carrying the auto build flag turns this on.
            return mpCurrentData.miAutoBuildUnlock > 0;
        }

        /// <summary>
        /// Moves the node at iOldIndex to iNewIndex, shifting the nodes between them.
        /// </summary>
        public virtual void moveBuildQueue(int iNewIndex, int iOldIndex)
        {
            // Remove, then insert: moving index 3 to 0 on A, B, C, D gives D, A, B, C, while
            // moving 0 to 2 gives B, C, A, D, since the insert index counts after the removal.
            if (iNewIndex != iOldIndex)
            {
                updateLastData(DirtyType.mllBuildQueue, mpCurrentData.mllBuildQueue, ref mpLastUpdateData.mllBuildQueue);
                CityQueueData pNode = getBuildQueue()[iOldIndex];
                getBuildQueue().RemoveAt(iOldIndex);
                getBuildQueue().Insert(iNewIndex, pNode);
            }
        }

        /// <summary>
        /// A queued node can be cancelled when it stands at iIndex and has not been hurried.
        /// </summary>
        public virtual bool canCancelBuildQueue(CityQueueData pQueueInfo, int iIndex)
        {
            return (getBuildQueueNode(iIndex) == pQueueInfo) && !pQueueInfo.mbHurried;
        }

        /// <summary>
        /// A new turn: the current build gains one turn's build rate; once its progress reaches
        /// the threshold it leaves the queue as the completed build and its unit or project is made.
        /// </summary>
        public virtual void doTurn()
        {
            // A completed build is visible for one turn and cleared at the start of the next.
            if (hasCompletedBuild())
            {
                clearCompletedBuild();
            }
            if (!hasBuild())
            {
                return;
            }

            CityQueueData pBuild = getCurrentBuild();
            // With a threshold of 400 tenths, progress 350 and a rate of 60, progress becomes 410
            // and the build completes; the next node keeps its own progress.
            changeCurrentBuildProgress(getBuildRate(pBuild.meBuild, pBuild.miType));
            if (getBuildProgress(pBuild) >= getBuildThreshold(pBuild))
            {
                // pBuild still holds the node after popping, so it can be stored as the completed
                // build and read for its type.
                popBuildQueue();
                setCompletedBuild(pBuild);

                if (pBuild.meBuild == infos().Globals.UNIT_BUILD)
                {
                    // The unit is made on the city tile for the owner.
                    game().createUnitNext((UnitType)pBuild.miType, tile(), getPlayer());
                }
                else if (pBuild.meBuild == infos().Globals.PROJECT_BUILD)
                {
                    // Projects are counted per type, with miType indexing the count array.
                    updateLastData(DirtyType.maiProjectCount, mpCurrentData.maiProjectCount, ref mpLastUpdateData.maiProjectCount);
                    mpCurrentData.maiProjectCount[pBuild.miType]++;
                }
            }
        }
        #endregion

        #region Hurry
        /// <summary>
        /// Any active effect with the no-hurry flag blocks every hurry.
        /// </summary>
        public virtual bool isNoHurry()
        {
            return mpCurrentData.miNoHurryUnlock > 0;
        }

        public virtual bool isHurryOrders()
        {
            return mpCurrentData.miHurryOrdersUnlock > 0;
        }

        /// <summary>
        /// Orders unlock for a single build type, counted separately from the city-wide one.
        /// </summary>
        public virtual bool isHurryOrders(BuildType eBuild)
        {
            return mpCurrentData.maiHurryOrdersUnlock[(int)eBuild] > 0;
        }

        public virtual int getHurryOrdersCount()
        {
            return mpCurrentData.miHurryOrdersCount;
        }

        public virtual void incrementHurryOrdersCount()
        {
            changeCount(DirtyType.miHurryOrdersCount, ref mpCurrentData.miHurryOrdersCount, ref mpLastUpdateData.miHurryOrdersCount, 1);
        }

        /// <summary>
        /// Each hurry kind is allowed by the build type's own flag, a city unlock or an unlock for
        /// the current build type.
        /// </summary>
        public virtual bool canHurry(CityBuildHurryType eHurry)
        {
            // Looks up the build info for the current type, so the checks below apply to whatever
            // build heads the queue.
            BuildType eBuild = getCurrentBuildType();
            InfoBuild pBuild = infos().build(eBuild);

            switch (eHurry)
            {
                case CityBuildHurryType.CIVICS:
                    return pBuild.mbHurryCivics || mpCurrentData.miHurryCivicsUnlock > 0 || mpCurrentData.maiHurryCivicsUnlock[(int)eBuild] > 0;
                case CityBuildHurryType.TRAINING:
                    return pBuild.mbHurryTraining || mpCurrentData.miHurryTrainingUnlock > 0 || mpCurrentData.maiHurryTrainingUnlock[(int)eBuild] > 0;
                case CityBuildHurryType.MONEY:
                    return pBuild.mbHurryMoney || mpCurrentData.miHurryMoneyUnlock > 0 || mpCurrentData.maiHurryMoneyUnlock[(int)eBuild] > 0;
                case CityBuildHurryType.ORDERS:
                    // Orders use their own check rather than the flag pattern.
                    return canHurryOrders();
                case CityBuildHurryType.POPULATION:
                    return pBuild.mbHurryPopulation || mpCurrentData.miHurryPopulationUnlock > 0 || mpCurrentData.maiHurryPopulationUnlock[(int)eBuild] > 0;
            }

            return false;
        }

        /// <summary>
        /// How many times each kind was hurried before; getHurryCost uses it to raise the price.
        /// </summary>
        public virtual int getHurryCount(CityBuildHurryType eHurry)
        {
            switch (eHurry)
            {
                case CityBuildHurryType.CIVICS: return mpCurrentData.miHurryCivicsCount;
                case CityBuildHurryType.TRAINING: return mpCurrentData.miHurryTrainingCount;
                case CityBuildHurryType.MONEY: return mpCurrentData.miHurryMoneyCount;
                case CityBuildHurryType.ORDERS: return mpCurrentData.miHurryOrdersCount;
                case CityBuildHurryType.POPULATION: return mpCurrentData.miHurryPopulationCount;
            }

            return 0;
        }

        /// <summary>
        /// Population has no yield and gives NONE; it is paid in citizens.
        /// </summary>
        public virtual YieldType getHurryYield(CityBuildHurryType eHurry)
        {
            switch (eHurry)
            {
                case CityBuildHurryType.CIVICS: return infos().Globals.CIVICS_YIELD;
                case CityBuildHurryType.TRAINING: return infos().Globals.TRAINING_YIELD;
                case CityBuildHurryType.MONEY: return infos().Globals.MONEY_YIELD;
                case CityBuildHurryType.ORDERS: return infos().Globals.ORDERS_YIELD;
            }

            return YieldType.NONE;
        }

        /// <summary>
        /// Orders use their own price. The other yields pay the whole remainder of the build, 10%
        /// more for each earlier hurry of that kind; population hurries cost one citizen.
        /// </summary>
        public virtual int getHurryCost(CityBuildHurryType eHurry)
        {
            if (eHurry == CityBuildHurryType.ORDERS)
            {
                return getHurryOrdersCost();
            }
            else if (eHurry == CityBuildHurryType.POPULATION)
            {
                return 1;
            }

            // With 30 whole units left after 2 earlier hurries of this kind the cost is 30 * 12 /
            // 10 = 36 before the cost modifier. Integer division rounds down: 7 left after 1 hurry
            // gives 77 / 10 = 7.
            CityQueueData kBuild = getCurrentBuild();
            int iCost = getBuildDiffWholePositive(kBuild) * (10 + getHurryCount(eHurry)) / 10;
            return getModifiedHurryCost(iCost, kBuild);
        }

        public virtual bool canHurryBuild(CityBuildHurryType eHurry)
        {
            // Checks run in order: owner and build, then the no-hurry flags, then the hurry kind's
            // permission, then the price.
            if (!hasPlayer() || !hasBuild())
            {
                return false;
            }

            if (isNoHurry() || isBuildNoHurry())
            {
                return false;
            }

            if (!canHurry(eHurry))
            {
                return false;
            }

            if (eHurry == CityBuildHurryType.POPULATION)
            {
                // More citizens than the cost are needed, so with a cost of 1 the city keeps at
                // least one citizen.
                return getCitizens() > getHurryCost(eHurry);
            }

            // Other kinds compare the player's whole stockpile of the hurry yield with the cost.
            return player().getYieldStockpileWhole(getHurryYield(eHurry)) >= getHurryCost(eHurry);
        }

        public virtual bool canHurryCivicsBuild()
        {
            return canHurryBuild(CityBuildHurryType.CIVICS);
        }

        public virtual bool canHurryTrainingBuild()
        {
            return canHurryBuild(CityBuildHurryType.TRAINING);
        }

        public virtual bool canHurryMoneyBuild()
        {
            return canHurryBuild(CityBuildHurryType.MONEY);
        }

        public virtual bool canHurryPopulationBuild()
        {
            return canHurryBuild(CityBuildHurryType.POPULATION);
        }

        /// <summary>
        /// The city's cost modifier for the kind of build is applied: unit cost for units, project
        /// cost for projects and specialist cost for specialists.
        /// </summary>
        public virtual int getModifiedHurryCost(int iCost, CityQueueData pQueueInfo)
        {
            int iModifier = 0;

            if (pQueueInfo.meBuild == infos().Globals.UNIT_BUILD)
            {
                // Unit cost modifiers are kept per unit type and indexed by miType.
                iModifier = mpCurrentData.maiUnitCostModifier[pQueueInfo.miType];
            }
            else if (pQueueInfo.meBuild == infos().Globals.PROJECT_BUILD)
            {
                iModifier = mpCurrentData.miProjectCostModifier;
            }
            else if (pQueueInfo.meBuild == infos().Globals.SPECIALIST_BUILD)
            {
                iModifier = mpCurrentData.miSpecialistCostModifier;
            }

            return Math.Max(0, infos().utils().modify(iCost, iModifier, false));
        }

        /// <summary>
        /// Discontent added by a hurry, raised by the city's hurry discontent modifier.
        /// </summary>
        public virtual int getHurryDiscontent()
        {
            return Math.Max(0, infos().utils().modify(infos().Globals.HURRY_DISCONTENT, mpCurrentData.miHurryDiscontentModifier, false));
        }
        #endregion

        #region Governor
        public virtual int getGovernorID()
        {
            // -1 marks a city without a governor.
            return mpCurrentData.miGovernorID;
        }

        public virtual bool hasGovernor()
        {
            return getGovernorID() != -1;
        }

        public virtual Character governor()
        {
            return (hasGovernor()) ? game().character(getGovernorID()) : null;
        }

        public virtual bool isEnablesGovernor()
        {
            // Any active effect carrying the enables-governor flag turns this on.
            return mpCurrentData.miEnablesGovernorUnlock > 0;
        }

        /// <summary>
        /// The link is kept both ways, as for agents: the old governor is released before the ID
        /// changes and the new one points at this city after it.
        /// </summary>
        public virtual void setGovernorID(int iNewValue)
        {
            if (getGovernorID() != iNewValue)
            {
                // Read before the write, since governor() looks the character up from the stored
                // ID.
                Character pPrevCharacter = governor();
                Character pNewCharacter = game().character(iNewValue);

                if (pPrevCharacter != null)
                {
                    pPrevCharacter.setCityGovernorID(-1);
                }

                updateLastData(DirtyType.miGovernorID, mpCurrentData.miGovernorID, ref mpLastUpdateData.miGovernorID);
                mpCurrentData.miGovernorID = iNewValue;

                if (pNewCharacter != null)
                {
                    pNewCharacter.setCityGovernorID(getID());
                }

                updateFamilyOpinion();
            }
        }

        public virtual int getGovernorTurn()
        {
            return mpCurrentData.miGovernorTurn;
        }

        public virtual void setGovernorTurn(int iNewValue)
        {
            if (getGovernorTurn() != iNewValue)
            {
                updateLastData(DirtyType.miGovernorTurn, mpCurrentData.miGovernorTurn, ref mpLastUpdateData.miGovernorTurn);
                mpCurrentData.miGovernorTurn = iNewValue;
            }
        }

        public virtual void clearGovernor()
        {
            // The link is dropped first, then the governor turn is reset to -1.
            setGovernorID(-1);
            setGovernorTurn(-1);
        }
        #endregion

        #region CultureEvent
        /// <summary>
        /// Growing culture fires the owner's culture event trigger for this city.
        /// </summary>
        protected virtual void doCultureEvent()
        {
            if (hasPlayer())
            {
                player().doEventTrigger(infos().Globals.CITY_CULTURE_EVENTTRIGGER, this);
            }
        }
        #endregion

        #region FoundReligion
        /// <summary>
        /// The game founds the religion with this city as its holy city, then the city takes it.
        /// The founding stat and event go to the owner.
        /// </summary>
        public virtual void foundReligion(ReligionType eReligion, bool bStateReligion = false, bool bTriggerEvent = true)
        {
            // The holy city is set first, so setReligion and later holy city checks already see
            // this city.
            game().setReligionHolyCity(eReligion, getID());
            setReligion(eReligion, true);

            if (hasPlayer())
            {
                player().incrementLeaderStat(infos().Globals.RELIGION_FOUNDED_STAT);

                if (bStateReligion)
                {
                    // Only when requested; by default founding does not change the state religion.
                    player().setStateReligion(eReligion);
                }

                if (bTriggerEvent)
                {
                    player().doEventTrigger(infos().Globals.RELIGION_FOUNDED_EVENTTRIGGER, this, eReligion);
                }
            }
        }
        #endregion

        #region Capture
        public virtual PlayerType getCapturePlayer()
        {
            return mpCurrentData.meCapturePlayer;
        }

        /// <summary>
        /// A city can be taken once its HP are gone.
        /// </summary>
        public virtual bool isVulnerable()
        {
            // HP is max HP minus damage, so this holds once damage reaches max.
            return getHP() <= 0;
        }

        public virtual void changeDamage(int iChange)
        {
            // Clamped to 0 through max HP, and only the clamped difference is applied: with max 20
            // and damage 15, a change of +10 stores 20, applying +5, and a change of -30 stores 0,
            // applying -15.
            int iNewValue = Math.Max(0, Math.Min(getHPMax(), getDamage() + iChange));
            changeCount(DirtyType.miDamage, ref mpCurrentData.miDamage, ref mpLastUpdateData.miDamage, iNewValue - getDamage());
        }
        #endregion

        #region Improvements
        /// <summary>
        /// Counts the improvements on the territory, by type and by class.
        /// </summary>
        public virtual void changeImprovementCount(ImprovementType eIndex, int iChange)
        {
            if (iChange != 0)
            {
                updateLastData(DirtyType.maiImprovementCount, mpCurrentData.maiImprovementCount, ref mpLastUpdateData.maiImprovementCount);
                // The type count always moves; the class count follows only when the improvement
                // has a class.
                mpCurrentData.maiImprovementCount[(int)eIndex] += iChange;

                ImprovementClassType eClass = infos().improvement(eIndex).meClass;
                if (eClass != ImprovementClassType.NONE)
                {
                    updateLastData(DirtyType.maiImprovementClassCount, mpCurrentData.maiImprovementClassCount, ref mpLastUpdateData.maiImprovementClassCount);
                    mpCurrentData.maiImprovementClassCount[(int)eClass] += iChange;
                }
            }
        }
        #endregion

        #region CityList
        /// <summary>
        /// Every yield's current value, less those eFlags leave out.
        /// </summary>
        public virtual YieldValues calculateNetYields(YieldFlags eFlags)
        {
            // Yields the flags leave out are neither computed nor written.
            YieldValues pValues = new YieldValues((int)infos().yieldsNum());

            for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
            {
                if ((eFlags & YieldFlags.NO_CULTURE) != 0 && eYield == infos().Globals.CULTURE_YIELD)
                {
                    continue;
                }
                if ((eFlags & YieldFlags.NO_DISCONTENT) != 0 && eYield == infos().Globals.DISCONTENT_YIELD)
                {
                    continue;
                }

                pValues.maiValues[(int)eYield] = calculateCurrentYield(eYield);
            }

            return pValues;
        }

        public virtual int calculateYield(YieldType eYield)
        {
            return calculateCurrentYield(eYield);
        }

        /// <summary>
        /// The culture level, counting the steps past the last culture.
        /// </summary>
        public virtual int getLevel()
        {
            // A culture with index 4 and 2 steps gives 6.
            return (int)getCulture() + getCultureStep();
        }

        /// <summary>
        /// How many players hold a family in this city.
        /// </summary>
        public virtual int getNumFamilies()
        {
            int iCount = 0;

            // Counts players whose family entry here is set, whether or not they hold the city
            // now.
            for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
            {
                if (hasPlayerFamily(eLoopPlayer))
                {
                    iCount++;
                }
            }

            return iCount;
        }

        /// <summary>
        /// The religions here, a holy city counting once more for each religion it is holy to.
        /// </summary>
        public virtual int getReligionRating()
        {
            // With 2 religions, holy city to one of them, the rating is 3.
            int iRating = getReligionCount();

            for (ReligionType eReligion = 0; eReligion < infos().religionsNum(); eReligion++)
            {
                if (isReligionHolyCity(eReligion))
                {
                    iRating++;
                }
            }

            return iRating;
        }

        public virtual CityStatusType getStatus()
        {
            // A governor present wins, then whether one could be placed, then disabled.
            if (hasGovernor())
            {
                return CityStatusType.GOVERNOR;
            }
            else if (canHaveGovenor())
            {
                return CityStatusType.NO_GOVERNOR;
            }

            return CityStatusType.GOVERNOR_DISABLED;
        }
        #endregion

        #region MilitaryUnits
        /// <summary>
        /// Counts the owner's military units in the territory, in all and by family.
        /// </summary>
        public virtual void changeMilitaryUnitCount(FamilyType eFamily, int iChange)
        {
            changeCount(DirtyType.miMilitaryUnitCount, ref mpCurrentData.miMilitaryUnitCount, ref mpLastUpdateData.miMilitaryUnitCount, iChange);

            // The total always moves; the per-family count only when a family is given.
            if (eFamily != FamilyType.NONE)
            {
                updateLastData(DirtyType.maiMilitaryUnitFamilyCount, mpCurrentData.maiMilitaryUnitFamilyCount, ref mpLastUpdateData.maiMilitaryUnitFamilyCount);
                mpCurrentData.maiMilitaryUnitFamilyCount[(int)eFamily] += iChange;
            }
        }
        #endregion

        #region BorderFill
        /// <summary>
        /// Claims each tile outside any territory whose neighbours all lie in this city's
        /// territory, so the borders enclose no gaps.
        /// </summary>
        public virtual void doBorderFill()
        {
            using (var scopedKeyList = CollectionCache.GetListScoped<int>())
            {
                // The loop walks a copy of the territory IDs taken before any claim, so tiles
                // claimed during the loop are not visited by it.
                List<int> aiTerritoryTiles = scopedKeyList.Value;
                aiTerritoryTiles.AddRange(getTerritoryTiles());

                foreach (int iTileID in aiTerritoryTiles)
                {
                    Tile pTile = game().tile(iTileID);

                    for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++)
                    {
                        Tile pGapTile = pTile.tileAdjacent(eDirection);
                        // Neighbours off the map or already in some territory are not gaps.
                        if (pGapTile == null || pGapTile.hasCityTerritory())
                        {
                            continue;
                        }

                        bool bEnclosed = true;

                        for (DirectionType eGapDirection = 0; eGapDirection < DirectionType.NUM_TYPES; eGapDirection++)
                        {
                            Tile pAdjacentTile = pGapTile.tileAdjacent(eGapDirection);
                            // Off-map neighbours do not break enclosure; a neighbour in another
                            // city's territory or in none does.
                            if (pAdjacentTile != null && pAdjacentTile.getCityTerritory() != getID())
                            {
                                bEnclosed = false;
                                break;
                            }
                        }

                        if (bEnclosed)
                        {
                            // The gap goes to this city's owner and tribe under this city's ID.
                            pGapTile.setOwner(getPlayer(), getTribe(), getID(), true, true);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
