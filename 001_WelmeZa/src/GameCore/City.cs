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
        public virtual int getLuxuryTurn(ResourceType eIndex)
        {
            // A value of -1 means the city does not hold this resource as a luxury. Any other
            // value is the turn the luxury started.
            return mpCurrentData.maiLuxuryTurn[(int)eIndex];
        }

        public virtual bool isLuxury(ResourceType eIndex)
        {
            return getLuxuryTurn(eIndex) != -1;
        }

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

        public virtual int getLuxuryTradeLength(ResourceType eIndex)
        {
            if (isLuxury(eIndex))
            {
                // This gives the number of turns the luxury has been held. For example, on turn 40
                // a luxury set on turn 25 gives 15.
                return game().getTurn() - getLuxuryTurn(eIndex);
            }

            return 0;
        }

        public virtual void setLuxuryTurn(ResourceType eIndex, int iNewValue)
        {
            if (getLuxuryTurn(eIndex) != iNewValue)
            {
                // The old luxury's effects are removed while the stored turn still has its old
                // value. They are applied again after the write. This keeps the effect counts and
                // the player's counts balanced when the entry moves between -1 and a real turn. If
                // the turn only changes from one real turn to another, the -1 and +1 cancel out.
                resetLuxury(eIndex, -1);
                // Every setter in this file calls updateLastData before it changes the field, so
                // the change is recorded for syncing.
                updateLastData(DirtyType.maiLuxuryTurn, mpCurrentData.maiLuxuryTurn, ref mpLastUpdateData.maiLuxuryTurn);
                mpCurrentData.maiLuxuryTurn[(int)eIndex] = iNewValue;
                resetLuxury(eIndex, 1);
            }
        }

        public virtual void clearLuxuryTurn(ResourceType eIndex)
        {
            setLuxuryTurn(eIndex, -1);
        }

        public virtual void clearLuxuryTurnAll()
        {
            for (ResourceType eResource = ResourceType.FIRST; eResource < infos().resourcesNum(); eResource++)
            {
                clearLuxuryTurn(eResource);
            }
        }

        /// <summary>
        /// This does nothing unless the resource is currently a luxury here. The callers therefore
        /// bracket the state change with -1 and +1, so each side is judged by the state at the
        /// moment it is called. The player's luxury count moves in the opposite direction to
        /// iChange.
        /// </summary>
        protected virtual void resetLuxury(ResourceType eResource, int iChange)
        {
            if (isLuxury(eResource))
            {
                player().changeLuxuryCount(eResource, -iChange);
                changeEffectCityCount(infos().Globals.LUXURY_EFFECTCITY, iChange);

                // The family luxury effect only applies while the city has a family. A change of
                // family therefore has to be bracketed with resetLuxuryAll, or these counts will
                // drift.
                if (hasFamily())
                {
                    EffectCityType eLuxuryEffectCity = familyClass().maeLuxuryEffectCity[(int)eResource];
                    if (eLuxuryEffectCity != EffectCityType.NONE)
                    {
                        changeEffectCityCount(eLuxuryEffectCity, iChange);
                    }
                }
            }
        }

        /// <summary>
        /// This applies or removes the luxury contributions of every resource at once, for use
        /// around changes that affect all luxuries.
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
        public virtual int getAgentTurn(PlayerType eIndex)
        {
            // A value of -1 means this player has no agent in the city.
            return mpCurrentData.maiAgentTurn[(int)eIndex];
        }

        public virtual bool isAgentPlayer(PlayerType eIndex)
        {
            return getAgentTurn(eIndex) != -1;
        }

        /// <summary>
        /// The city counts as having an agent for the team if any player on that team has an agent
        /// turn set.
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
        /// This is checked in order. Show-all-map in the renderer comes first, then the owning
        /// team, then agents. In character games a team needs an agent character rather than just
        /// an agent turn.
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
        /// This only stores the value and records the change. It has no reveal or character side
        /// effects. setAgentTurn adds those.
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
        /// Setting a real turn reveals tiles to the agent's team. In character games only the city
        /// tile is revealed; otherwise every territory tile is. Setting -1 also clears the agent
        /// character, so a character cannot stay attached without an agent turn.
        /// </summary>
        public virtual void setAgentTurn(PlayerType eIndex, int iNewValue)
        {
            if (getAgentTurn(eIndex) != iNewValue)
            {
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

                        foreach (int eTile in getTerritoryTiles())
                        {
                            game().tile(eTile).doTileReveal(eTeam, eIndex, 1, false);
                        }
                    }
                }
                else
                {
                    clearAgentCharacter(eIndex);
                }
            }
        }

        public virtual void changeAgentTurn(PlayerType eIndex, int iChange)
        {
            // The -1 sentinel is not special-cased. A change applied to a cleared entry starts
            // counting from -1.
            setAgentTurn(eIndex, getAgentTurn(eIndex) + iChange);
        }

        public virtual void clearAgentTurn(PlayerType eIndex)
        {
            setAgentTurn(eIndex, -1);
        }

        public virtual int getAgentCharacterID(PlayerType eIndex)
        {
            return mpCurrentData.maiAgentCharacterID[(int)eIndex];
        }

        public virtual bool hasAgentCharacter(PlayerType eIndex)
        {
            return getAgentCharacterID(eIndex) != -1;
        }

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

        public virtual Character agentCharacter(PlayerType eIndex)
        {
            if (hasAgentCharacter(eIndex))
            {
                return game().character(getAgentCharacterID(eIndex));
            }

            return null;
        }

        public virtual void loadAgentCharacterID(PlayerType eIndex, int iNewValue)
        {
            if (getAgentCharacterID(eIndex) != iNewValue)
            {
                // The previous character has to be read before the ID is overwritten, because
                // agentCharacter looks it up from the stored ID. Otherwise the old character would
                // keep pointing at this city.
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
                    // The link is kept both ways. The character stores this city's ID as long as
                    // the city stores the character.
                    pNewCharacter.setCityAgentID(getID());
                }
            }
        }

        public virtual void setAgentCharacterID(PlayerType eIndex, int iNewValue)
        {
            if (getAgentCharacterID(eIndex) != iNewValue)
            {
                // Assigning a character reveals the whole territory to its team. Clearing to -1
                // reveals nothing.
                if (iNewValue != -1)
                {
                    TeamType eTeam = game().player(eIndex).getTeam();

                    foreach (int eTile in getTerritoryTiles())
                    {
                        game().tile(eTile).doTileReveal(eTeam, eIndex, 1, false);
                    }
                }

                loadAgentCharacterID(eIndex, iNewValue);
            }
        }

        public virtual void clearAgentCharacter(PlayerType eIndex)
        {
            setAgentCharacterID(eIndex, -1);
        }
        #endregion

        #region Culture
        public virtual int getTeamCultureStep(TeamType eIndex)
        {
            return mpCurrentData.maiTeamCultureStep[(int)eIndex];
        }

        public virtual int getCultureStep()
        {
            // The culture step is read for the last team, not for the current team.
            return getTeamCultureStep(getLastTeam());
        }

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
        public virtual int getTeamDiscontentLevel(TeamType eIndex)
        {
            return mpCurrentData.maiTeamDiscontentLevel[(int)eIndex];
        }

        /// <summary>
        /// A city with no player always reports discontent 0.
        /// </summary>
        public virtual int getDiscontentLevel()
        {
            if (hasPlayer())
            {
                return getTeamDiscontentLevel(getTeam());
            }

            return 0;
        }

        public virtual int getDiscontentLevelYieldModifier(YieldType eYield)
        {
            return infos().Helpers.getDiscontentLevelYieldModifier(getDiscontentLevel(), eYield);
        }

        public virtual void loadTeamDiscontentLevel(TeamType eIndex, int iNewValue)
        {
            if (getTeamDiscontentLevel(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiTeamDiscontentLevel, mpCurrentData.maiTeamDiscontentLevel, ref mpLastUpdateData.maiTeamDiscontentLevel);
                mpCurrentData.maiTeamDiscontentLevel[(int)eIndex] = iNewValue;
            }
        }

        protected virtual void setDiscontentLevel(int iNewValue)
        {
            if (!hasPlayer())
            {
                return;
            }

            if (getTeamDiscontentLevel(getTeam()) != iNewValue)
            {
                // Negative levels are stored as 0, and the discontent yield progress is reset. For
                // example, level 1 changed by -2 stores 0 and also clears the progress.
                if (iNewValue >= 0)
                {
                    loadTeamDiscontentLevel(getTeam(), iNewValue);
                }
                else
                {
                    loadTeamDiscontentLevel(getTeam(), 0);
                    setYieldProgress(infos().Globals.DISCONTENT_YIELD, 0);
                }

                // The highest level is compared with the requested value, not the stored one. The
                // discontent event fires only when a new high is reached.
                if (getTeamDiscontentLevelHighest(getTeam()) < iNewValue)
                {
                    setTeamDiscontentLevelHighest(getTeam(), iNewValue);

                    player().doEventTrigger(infos().Globals.CITY_DISCONTENT_EVENTTRIGGER, this);
                }

                // This runs on every real change, including a clamp to 0.
                updateFamilyOpinion();
            }
        }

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
        protected virtual DictionaryList<EventStoryType, int> getEventStoryTurns()
        {
            return mpCurrentData.mdEventStoryTurn;
        }

        public virtual int getEventStoryTurn(EventStoryType eIndex)
        {
            // A story that is missing from the dictionary reads as -1, the same as never having
            // happened.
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
        public virtual bool isReligion(ReligionType eIndex)
        {
            return mpCurrentData.mabReligion[(int)eIndex];
        }

        public virtual bool isReligionHolyCity(ReligionType eIndex)
        {
            return game().getReligionHolyCity(eIndex) == getID();
        }

        public virtual bool isReligionHolyCityAny()
        {
            for (ReligionType eReligion = 0; eReligion < infos().religionsNum(); eReligion++)
            {
                if (game().getReligionHolyCity(eReligion) == getID()) return true;
            }
            return false;
        }

        public virtual void setReligion(ReligionType eIndex, bool bNewValue)
        {
            if (isReligion(eIndex) != bNewValue)
            {
                // The old religion's counts are removed while the flag still holds the old state.
                // Both kinds of religion effect are also removed around the write. This keeps the
                // city, player and game religion counts balanced.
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

                resetReligionCityEffect(-1);
                resetReligionOpinionCityEffect(-1);

                updateLastData(DirtyType.mabReligion, mpCurrentData.mabReligion, ref mpLastUpdateData.mabReligion);
                mpCurrentData.mabReligion[(int)eIndex] = bNewValue;

                // The effects are applied again in the reverse of the order they were removed.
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

        public virtual void spreadReligion(ReligionType eReligion, Player pSpreadPlayer = null, bool bTriggerEvent = true)
        {
            // This does nothing if the religion is already present. An unfounded religion is
            // founded here instead of spread, and the spread stat and event are skipped.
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

        public virtual bool canRemoveReligion(ReligionType eReligion)
        {
            return (isReligion(eReligion) && !isReligionHolyCity(eReligion));
        }

        /// <summary>
        /// This does not check canRemoveReligion. Callers that must keep holy cities have to check
        /// it first. The remove event fires even if the religion was absent.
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
        public virtual bool isConnectedPlayer(PlayerType eIndex)
        {
            return mpCurrentData.mabConnectedPlayer[(int)eIndex];
        }

        public virtual bool isConnectedForeign(PlayerType eIndex)
        {
            return (isConnectedPlayer(eIndex) && (getPlayer() != eIndex));
        }

        public virtual bool isConnected()
        {
            if (hasPlayer())
            {
                return isConnectedPlayer(getPlayer());
            }

            return false;
        }

        public virtual void setConnectedPlayer(PlayerType eIndex, bool bNewValue)
        {
            if (isConnectedPlayer(eIndex) != bNewValue)
            {
                updateLastData(DirtyType.mabConnectedPlayer, mpCurrentData.mabConnectedPlayer, ref mpLastUpdateData.mabConnectedPlayer);
                mpCurrentData.mabConnectedPlayer[(int)eIndex] = bNewValue;

                // The connected effect only tracks the owner's own connection. Connections to
                // foreign players only change the flag.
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

        public virtual void updateConnected(TeamType eTeam)
        {
            using var Profile = new UnityProfileScope($"{nameof(City)}.{nameof(updateConnected)}");

            Tile pCityTile = tile();

            for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
            {
                // TeamType.NONE means every player is updated. Otherwise only players on that team
                // are updated.
                if (eTeam == TeamType.NONE || eTeam == game().player(eLoopPlayer).getTeam())
                {
                    setConnectedPlayer(eLoopPlayer, pCityTile.tradeNetworkTest(eLoopPlayer));
                }
            }
        }
        #endregion

        #region EventStoryOption
        protected virtual SetList<EventOptionType> getEventStoryOptions()
        {
            return mpCurrentData.mseEventStoryOption;
        }

        public virtual bool isEventStoryOption(EventOptionType eIndex)
        {
            return getEventStoryOptions().Contains(eIndex);
        }

        public virtual void makeEventStoryOption(EventOptionType eIndex)
        {
            // This only adds options. Nothing here ever removes one.
            if (!isEventStoryOption(eIndex))
            {
                updateLastData(DirtyType.mseEventStoryOption, mpCurrentData.mseEventStoryOption, ref mpLastUpdateData.mseEventStoryOption);
                mpCurrentData.mseEventStoryOption.Add(eIndex);
            }
        }
        #endregion

        #region Family
        public virtual FamilyType getPlayerFamily(PlayerType eIndex)
        {
            return mpCurrentData.maePlayerFamily[(int)eIndex];
        }

        public virtual bool hasPlayerFamily(PlayerType eIndex)
        {
            return getPlayerFamily(eIndex) != FamilyType.NONE;
        }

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
        public virtual CultureType getTeamCulture(TeamType eIndex)
        {
            return mpCurrentData.maeTeamCulture[(int)eIndex];
        }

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

        public virtual void loadTeamCulture(TeamType eIndex, CultureType eNewValue)
        {
            if (getTeamCulture(eIndex) != eNewValue)
            {
                // The culture effect is removed and applied again around the write.
                // resetTeamCulture reads getCulture, which uses the last team. So only a write for
                // that team shifts which effect is applied.
                resetTeamCulture(-1);

                updateLastData(DirtyType.maeTeamCulture, mpCurrentData.maeTeamCulture, ref mpLastUpdateData.maeTeamCulture);
                mpCurrentData.maeTeamCulture[(int)eIndex] = eNewValue;

                resetTeamCulture(1);
            }
        }

        protected virtual void setTeamCulture(TeamType eIndex, CultureType eNewValue)
        {
            if (getTeamCulture(eIndex) != eNewValue)
            {
                loadTeamCulture(eIndex, eNewValue);
                
                // Goals and achievements are only refreshed when the changed team is the owner.
                // Victory is checked for any team.
                if (getTeam() == eIndex)
                {
                    player().markDirtyGoals();

                    for (AchievementType eAchievement = 0; eAchievement < infos().achievementsNum(); eAchievement++)
                    {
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

        public virtual void growCulture(bool bTriggerEvent = true)
        {
            // Once the culture reaches the last index, further growth raises the culture step
            // instead of the culture. For example, with 5 cultures, index 4 grows its step.
            if ((int)(getTeamCulture(getTeam())) == (infos().culturesNum() - 1))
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

            // Every active city effect that has a culture bonus pays out on each growth, even when
            // bTriggerEvent is false.
            for (EffectCityType eEffectCity = 0; eEffectCity < infos().effectCitiesNum(); eEffectCity++)
            {
                if (getEffectCityCount(eEffectCity) > 0)
                {
                    BonusType eCultureBonus = infos().effectCity(eEffectCity).meCultureBonus;
                    if (eCultureBonus != BonusType.NONE)
                    {
                        using (TextBuilder pBuilder = TextBuilder.GetTextBuilder(TextManager))
                        {
                            player().doBonus(eCultureBonus, pBuilder, data3: this);

                            if (pBuilder.HasContent)
                            {
                                string sMessage = pBuilder.ProfiledToString();
                                sMessage = HelpLinkParser.Instance?.ParseXmlHelpLinkTags(sMessage) ?? sMessage;

                                game().sendTileText(sMessage, getTileID(), getTeam());
                                player().pushLogData(TextManager.TEXT("TEXT_GAME_CITY_YIELD_FROM_CULTURE_EVENT", sMessage.TEXTVAR()), GameLogType.CITY_EVENT);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region TerritoryTiles
        public virtual SetList<int> getTerritoryTiles()
        {
            return mpCurrentData.msiTerritoryTiles;
        }

        public virtual int getTerritoryTileCount()
        {
            return mpCurrentData.msiTerritoryTiles.Count;
        }

        public virtual void addTerritoryTile(int iTileID)
        {
            // A change is recorded even when the tile is already present or already absent.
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
        protected virtual List<CityQueueData> getBuildQueue()
        {
            return mpCurrentData.mllBuildQueue;
        }

        public virtual CityQueueData getBuildQueueNode(int iIndex)
        {
            // This returns null for any index out of range, including negative ones.
            if (getBuildCount() <= iIndex || iIndex < 0)
            {
                return null;
            }

            return getBuildQueue()[iIndex];
        }

        public virtual CityQueueData getCurrentBuild()
        {
            if (hasBuild())
            {
                return getBuildQueueNode(0);
            }
            
            return null;
        }

        public virtual BuildType getCurrentBuildType()
        {
            CityQueueData pBuildQueue = getCurrentBuild();

            // With no current build this returns -1 cast to BuildType.
            return (BuildType)(pBuildQueue == null ? -1 : (int)pBuildQueue.meBuild);
        }
        
        public virtual int getBuildCount()
        {
            return getBuildQueue().Count;
        }

        public virtual bool hasBuild()
        {
            // A queue whose front node is BuildType.NONE counts as having no build.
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

        public virtual bool isIdle()
        {
            return !hasBuild() && !isAutoBuild();
        }

        public virtual bool isBuildNoHurry()
        {
            // getCurrentBuild is only used here after a build type has matched, so it is not null
            // at these points.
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

        public virtual CityQueueData getCompletedBuild()
        {
            return mpCurrentData.mLastCompletedBuild;
        }

	    public bool hasCompletedBuild()
        {
            // This relies on mLastCompletedBuild never being null. clearCompletedBuild empties it
            // in place rather than replacing it.
            return mpCurrentData.mLastCompletedBuild.meBuild != BuildType.NONE;
        }

        public virtual void setCompletedBuild(CityQueueData pBuild)
        {
            updateLastData(DirtyType.mLastCompletedBuild, mpCurrentData.mLastCompletedBuild, ref mpLastUpdateData.mLastCompletedBuild);
            mpCurrentData.mLastCompletedBuild = pBuild;
        }

        public virtual void clearCompletedBuild()
        {
            updateLastData(DirtyType.mLastCompletedBuild, mpCurrentData.mLastCompletedBuild, ref mpLastUpdateData.mLastCompletedBuild);
            mpCurrentData.mLastCompletedBuild.Clear();
        }

        public virtual YieldType getBuildYieldType(BuildType eBuild, int iType)
        {
            if (eBuild == infos().Globals.UNIT_BUILD)
            {
                return infos().unit((UnitType)iType).meProductionType;
            }

            // Every build that is not a unit, including projects and specialists, uses the civics
            // yield.
            return infos().Globals.CIVICS_YIELD;
        }

        public virtual YieldType getBuildYieldType(CityQueueData pQueueInfo)
        {
            return getBuildYieldType(pQueueInfo.meBuild, pQueueInfo.miType);
        }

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

        public virtual int getBuildThresholdWhole(CityQueueData pQueueInfo)
        {
            if (pQueueInfo.meBuild == infos().Globals.PROJECT_BUILD)
            {
                return infos().project((ProjectType)pQueueInfo.miType).miCivics;
            }
            else if (pQueueInfo.meBuild == infos().Globals.SPECIALIST_BUILD)
            {
                // For specialist builds, miData holds the tile ID, and the cost depends on that
                // tile's improvement.
                return player().getSpecialistBuildCost((SpecialistType)pQueueInfo.miType, this, game().tile(pQueueInfo.miData).getImprovement());
            }
            else if (pQueueInfo.meBuild == infos().Globals.UNIT_BUILD)
            {
                return player().getUnitBuildCost((UnitType)pQueueInfo.miType, this);
            }

            return 0;
        }

        public virtual int getBuildThreshold(CityQueueData pQueueInfo)
        {
            // Progress is kept in tenths. For example, a whole cost of 50 gives a threshold of
            // 500.
            return getBuildThresholdWhole(pQueueInfo) * 10;
        }

        public virtual int getBuildDiff(CityQueueData pQueueInfo)
        {
            return getBuildThreshold(pQueueInfo) - getBuildProgress(pQueueInfo);
        }

        public virtual int getBuildDiffWholePositive(CityQueueData pQueueInfo)
        {
            // Integer division truncates, and overshoot is clamped to 0. For example, threshold
            // 500 and progress 437 give a diff of 63, which becomes 6. Progress 520 gives 0.
            return Math.Max(0, getBuildDiff(pQueueInfo) / 10);
        }

        public virtual int getBuildRate(BuildType eBuild, int iData)
        {
            return getYield(getBuildYieldType(eBuild, iData), eBuild, iData);
        }

        public virtual int getBuildTurnsLeft(CityQueueData pQueueInfo)
        {
            return infos().Helpers.turnsLeft(getBuildThresholdWhole(pQueueInfo), getBuildProgress(pQueueInfo), getBuildRate(pQueueInfo.meBuild, pQueueInfo.miType));
        }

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
        
        public virtual void changeCurrentBuildProgress(int iChange)
        {
            // This needs a current build. With an empty queue, getCurrentBuild returns null.
            setCurrentBuildProgress(getCurrentBuild().miProgress + iChange);
        }

        protected virtual void pushBuildQueue(CityQueueData buildInfo, bool bFirst = false)
        {
            updateLastData(DirtyType.mllBuildQueue, mpCurrentData.mllBuildQueue, ref mpLastUpdateData.mllBuildQueue);
            getBuildQueue().Add(buildInfo);
            
            // The node is appended first and then moved to the front, so a single change covers
            // both steps.
            if (bFirst)
            {
                moveBuildQueue(0, getBuildCount() - 1);
            }
        }

        /// <summary>
        /// The unit's yield cost is copied into the queue entry when it is pushed. Cost changes
        /// after that do not affect it.
        /// </summary>
        protected virtual void pushBuildUnit(UnitType eUnit)
        {
            using (var yieldCostScope = CollectionCache.GetDictionaryScoped<YieldType, int>())
            {
                player().getUnitYieldCost(eUnit, this, yieldCostScope.Value);
                pushBuildQueue(new CityQueueData(infos().Globals.UNIT_BUILD, (int)eUnit, -1, 0, false, yieldCostScope.Value), true);
            }
        }

        public virtual void pushBuildProjectFirst(ProjectType eProject)
        {
            using (var yieldCostScope = CollectionCache.GetDictionaryScoped<YieldType, int>())
            {
                Dictionary<YieldType, int> aiProjectYieldCost = yieldCostScope.Value;
                player().getProjectYieldCost(eProject, this, aiProjectYieldCost);

                pushBuildQueue(new CityQueueData(infos().Globals.PROJECT_BUILD, (int)eProject, -1, 0, false, yieldCostScope.Value), true);
            }
        }

        protected virtual void popBuildQueue()
        {
            updateLastData(DirtyType.mllBuildQueue, mpCurrentData.mllBuildQueue, ref mpLastUpdateData.mllBuildQueue);
            // The front node must exist, since RemoveAt(0) on an empty List throws.
            getBuildQueue().RemoveAt(0);
        }
        #endregion
    }
}
