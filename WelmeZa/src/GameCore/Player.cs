/*
 * Keeps one player's game state and the rules that read and change it. All synchronised state
 * lives in mpCurrentData. Each setter first compares the new value with the old one, then hands
 * the old value to updateLastData, and only then writes, so an unchanged value never dirties
 * anything. Cities, units, characters and tiles are held as IDs and looked up through game() on
 * each use, which is why most loops skip null lookups. Opinions, the succession line and family
 * heads are derived values: update methods recompute them and store them only when they differ.
 * doTurn runs a turn in a fixed order: city turns, then the yield income, then research, then
 * opinions, then the AI, and last the goals.
 */
using System;
using System.Collections.Generic;

using Ixretec.SystemCore;

using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
    /// <summary>
    /// A player of the game: its nation, team, leader and family, its cities and units, and its
    /// turn state.
    /// </summary>
    public partial class Player : GameCoreObject
    {
        /// <summary>
        /// Both text helpers are looked up through game() on every access; they are never cached.
        /// </summary>
        protected virtual HelpText HelpText => game().HelpText;
        protected virtual TextManager TextManager => game().textManager();

        /// <summary>
        /// Null until init or initClient has created the AI.
        /// </summary>
        public virtual PlayerAI AI => mpAI;

        public override string ToString()
        {
            // Uses the zero-based slot, unlike getPlayerNameVariable, which adds 1. Slot 0 prints
            // "Player 0" here but is named "Player 1" there.
            return "Player " + ((int)getPlayer()).ToString();
        }

        //
        // IDENTITY
        //
        public virtual PlayerType getPlayer()
        {
            return mpCurrentData.mePlayer;
        }
        public virtual TeamType getTeam()
        {
            return mpCurrentData.meTeam;
        }
        public virtual NationType getNation()
        {
            return mpCurrentData.meNation;
        }
        public virtual bool hasNation()
        {
            return getNation() != NationType.NONE;
        }
        public virtual InfoNation nation()
        {
            // Returns null when there is no nation, which is why getCrest and the colour methods
            // test hasNation first.
            return hasNation() ? infos().nation(getNation()) : null;
        }
        /// <summary>
        /// The nation is set once at setup; its families become the player's.
        /// </summary>
        public virtual void loadNation(NationType eNation)
        {
            // Loading the same nation again does nothing, so its family list is left as it is.
            if (getNation() != eNation)
            {
                updateLastData(DirtyType.meNation, mpCurrentData.meNation, ref mpLastUpdateData.meNation);
                mpCurrentData.meNation = eNation;

                // Rebuilds the family list from scratch: every family whose mabNation flag is set
                // for eNation, in FamilyType order. Families added earlier by foundCity are
                // dropped, and loading NONE leaves the list empty.
                updateLastData(DirtyType.maeFamilies, mpCurrentData.maeFamilies, ref mpLastUpdateData.maeFamilies);
                mpCurrentData.maeFamilies.Clear();
                if (eNation != NationType.NONE)
                {
                    for (FamilyType eFamily = 0; eFamily < infos().familiesNum(); eFamily++)
                    {
                        if (infos().family(eFamily).mabNation[(int)eNation])
                        {
                            mpCurrentData.maeFamilies.Add(eFamily);
                        }
                    }
                }
            }
        }
        public virtual string getOnlineID()
        {
            return mpCurrentData.mzOnlineID;
        }
        public virtual string getName()
        {
            return mpCurrentData.mzName;
        }
        public virtual TextVariable getPlayerNameVariable()
        {
            // Tries three sources in turn: the stored name, then the nation's name, then "Player
            // N" counted from 1. Slot 2 with no name and no nation becomes "Player 3".
            if (!string.IsNullOrEmpty(getName()))
            {
                return getName().TEXTVAR();
            }
            return hasNation() ? HelpText.TEXTVAR_TYPE(nation().meName) : ("Player " + ((int)getPlayer() + 1).ToString()).TEXTVAR();
        }
        public virtual CrestType getCrest()
        {
            return hasNation() ? nation().meCrest : CrestType.NONE;
        }

        public virtual bool isHuman()
        {
            return mpCurrentData.mbHuman;
        }
        public virtual bool isAlive()
        {
            return mpCurrentData.mbAlive;
        }
        /// <summary>
        /// Changes the state only when the value differs, so a repeated call marks nothing.
        /// </summary>
        protected virtual void setAlive(bool bNewValue)
        {
            if (isAlive() != bNewValue)
            {
                updateLastData(DirtyType.mbAlive, mpCurrentData.mbAlive, ref mpLastUpdateData.mbAlive);
                mpCurrentData.mbAlive = bNewValue;
            }
        }
        public virtual bool isSurrendered()
        {
            return mpCurrentData.mbSurrendered;
        }
        /// <summary>
        /// A player is founded once it has founded its first city.
        /// </summary>
        public virtual bool isFounded()
        {
            // True as soon as a capital ID is set or any city ID is on the list.
            return getCapitalCityID() != -1 || getNumCities() > 0;
        }
        /// <summary>
        /// A plain property that lives outside NetworkData, so changing it goes through no dirty
        /// tracking.
        /// </summary>
        public virtual bool ConnectedToServer { get; set; } = true;

        public virtual bool isAIAutoPlay()
        {
            // True only for a human whose play was handed to the AI. A computer player is AI
            // controlled but not human, so it gives false.
            return mpCurrentData.mbAIControlled && isHuman();
        }
        public virtual void setAIControlled(bool bNewValue)
        {
            if (mpCurrentData.mbAIControlled != bNewValue)
            {
                updateLastData(DirtyType.mbAIControlled, mpCurrentData.mbAIControlled, ref mpLastUpdateData.mbAIControlled);
                mpCurrentData.mbAIControlled = bNewValue;
            }
        }
        public virtual bool isAIControlled()
        {
            return mpCurrentData.mbAIControlled;
        }
        /// <summary>
        /// An AI player, or a human whose turns the AI plays up to the turn it was given.
        /// </summary>
        public virtual bool isAIPlaying()
        {
            // The turn limit applies only to humans, and -1 means no limit. With a limit of 12,
            // the AI still plays turn 12 but not turn 13, even though mbAIControlled stays true. A
            // non-human with AI control always plays.
            return isAIControlled() && (mpCurrentData.miAIControlledToTurn == -1 || game().getTurn() <= mpCurrentData.miAIControlledToTurn || !isHuman());
        }
        public virtual void setAIControlledToTurn(int iTurn)
        {
            if (mpCurrentData.miAIControlledToTurn != iTurn)
            {
                updateLastData(DirtyType.miAIControlledToTurn, mpCurrentData.miAIControlledToTurn, ref mpLastUpdateData.miAIControlledToTurn);
                mpCurrentData.miAIControlledToTurn = iTurn;
            }
            // Turns AI control on in every case, even when the turn limit was already iTurn.
            setAIControlled(true);
        }
        public virtual int getNumGameLoads()
        {
            return mpCurrentData.miNumGameLoads;
        }
        public virtual void setNumGameLoads(int iNewValue)
        {
            if (getNumGameLoads() != iNewValue)
            {
                updateLastData(DirtyType.miNumGameLoads, mpCurrentData.miNumGameLoads, ref mpLastUpdateData.miNumGameLoads);
                mpCurrentData.miNumGameLoads = iNewValue;
            }
        }
        public virtual bool isPlayerOption(PlayerOptionType eOption)
        {
            // NONE reads as false here instead of indexing slot -1.
            return eOption != PlayerOptionType.NONE && mpCurrentData.mabPlayerOption[(int)eOption];
        }
        public virtual void setPlayerOption(PlayerOptionType eOption, bool bNewValue)
        {
            if (isPlayerOption(eOption) != bNewValue)
            {
                updateLastData(DirtyType.mabPlayerOption, mpCurrentData.mabPlayerOption, ref mpLastUpdateData.mabPlayerOption);
                mpCurrentData.mabPlayerOption[(int)eOption] = bNewValue;
            }
        }

        //
        // COLORS
        //
        public virtual void setTeamColorIndex(int iNewValue)
        {
            // Only the stored index changes. getPrimaryPlayerColor and getSecondaryPlayerColor
            // pick their colours from the nation's team colour entry.
            if (mpCurrentData.miTeamColorIndex != iNewValue)
            {
                updateLastData(DirtyType.miTeamColorIndex, mpCurrentData.miTeamColorIndex, ref mpLastUpdateData.miTeamColorIndex);
                mpCurrentData.miTeamColorIndex = iNewValue;
            }
        }
        /// <summary>
        /// The nation's team colour gives the player colours; the colour index picks among them.
        /// With team colours on, the viewer's own team always shows in the team colour.
        /// </summary>
        public virtual PlayerColorType getPrimaryPlayerColor(Player pActivePlayer)
        {
            if (!hasNation())
            {
                return PlayerColorType.NONE;
            }
            // With team colours on, every player gets meTeamPlayerColor, whoever is viewing.
            // Otherwise the first entry of maePlayerColors is used, or NONE when that list is
            // empty.
            InfoTeamColor pTeamColor = infos().teamColor(nation().meTeamColor);
            if (game().isTeamColors())
            {
                return pTeamColor.meTeamPlayerColor;
            }
            return pTeamColor.maePlayerColors.Count == 0 ? PlayerColorType.NONE : pTeamColor.maePlayerColors[0];
        }
        public virtual PlayerColorType getSecondaryPlayerColor(Player pActivePlayer)
        {
            if (!hasNation())
            {
                return PlayerColorType.NONE;
            }
            InfoTeamColor pTeamColor = infos().teamColor(nation().meTeamColor);
            // Uses the second player colour when there are at least two, and falls back to the
            // primary colour otherwise.
            return pTeamColor.maePlayerColors.Count > 1 ? pTeamColor.maePlayerColors[1] : getPrimaryPlayerColor(pActivePlayer);
        }
        public virtual ColorType getPlayerNameColor(Player pActivePlayer)
        {
            PlayerColorType eColor = getPrimaryPlayerColor(pActivePlayer);
            // A NONE primary colour, which includes the case of having no nation, maps to
            // Globals.COLOR_UNDEFINED instead of a lookup.
            return (eColor == PlayerColorType.NONE) ? infos().Globals.COLOR_UNDEFINED : infos().playerColor(eColor).meTextColor;
        }
        public virtual ColorType getBorderColor(Player pActivePlayer)
        {
            PlayerColorType eColor = getPrimaryPlayerColor(pActivePlayer);
            return (eColor == PlayerColorType.NONE) ? infos().Globals.COLOR_UNDEFINED : infos().playerColor(eColor).meBorderColor;
        }
        /// <summary>
        /// How far past its borders the player sees.
        /// </summary>
        public virtual int getBorderVisibility()
        {
            // Comes straight from the global setting; it is the same value for every player.
            return infos().Globals.BORDER_VISIBILITY;
        }

        //
        // TURN
        //
        public virtual bool isTurnEnded()
        {
            return mpCurrentData.mbTurnEnded;
        }
        public virtual void loadTurnEnded(bool bNewValue)
        {
            // Unlike the setters guarded by game rules, this writes whatever value it is given;
            // the only test is for a change.
            if (isTurnEnded() != bNewValue)
            {
                updateLastData(DirtyType.mbTurnEnded, mpCurrentData.mbTurnEnded, ref mpLastUpdateData.mbTurnEnded);
                mpCurrentData.mbTurnEnded = bNewValue;
            }
        }
        public virtual bool isProcessingTurn()
        {
            return mbProcessingTurn;
        }
        /// <summary>
        /// A human may end the turn when no decision waits and research is chosen.
        /// </summary>
        public virtual bool canEndTurn(bool bForce)
        {
            // Outside the player's own turn, or once the turn has ended, this is false even with
            // bForce. bForce only skips the tests for pending decisions and unchosen research.
            if (!game().isCurrentPlayerTurn(getPlayer()) || isTurnEnded())
            {
                return false;
            }
            return bForce || (getNumDecisions() == 0 && !shouldChooseResearch());
        }
        public virtual void start()
        {
            // Builds the succession line and the character opinions from the current court. Each
            // step writes only where its stored value differs.
            updateSuccession();
            updateCharacterOpinionAll();
        }
        /// <summary>
        /// The player's start of turn: cities and characters act, yields come in, the AI
        /// manages the nation of a player it plays.
        /// </summary>
        public virtual void doTurn()
        {
            // A dead player skips the whole turn, its AI included.
            if (!isAlive())
            {
                return;
            }

            // The flag is set just outside the try block, and the finally clause below clears it,
            // so an exception cannot leave it set.
            mbProcessingTurn = true;
            try
            {
                // City turns run first, so the yield income computed below already reflects
                // whatever the cities changed.
                for (int i = 0; i < getNumCities(); i++)
                {
                    cityAt(i).doTurn();
                }
                // One updateLastData call covers the whole array before the loop writes several
                // slots, as with every array field here.
                updateLastData(DirtyType.maiYieldStockpile, mpCurrentData.maiYieldStockpile, ref mpLastUpdateData.maiYieldStockpile);
                for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
                {
                    // The net yield is added without the ×10 that changeYieldStockpileWhole
                    // applies, so it lands in the same tenths as the stockpile. A net of 25 raises
                    // the stored value by 25, which is 2.5 whole units.
                    mpCurrentData.maiYieldStockpile[(int)eYield] += calculateNetYieldAfterUnits(eYield);
                }
                // Research recomputes the net science yield itself, so it sees the same city state
                // as the income step above.
                doResearch();
                updateCharacterOpinionAll();
                updateReligionOpinionAll();
                updateFamilyOpinionAll();
                // The AI acts only after the player's own updates, and only for a player it is
                // currently playing.
                if (isAIPlaying())
                {
                    AI.doTurn();
                }
                // A non-forced update: goals are rebuilt only if something marked them dirty
                // during the turn.
                updateGoals(false);
            }
            finally
            {
                mbProcessingTurn = false;
            }
        }

        //
        // START
        //
        public virtual int getNumStartingTiles()
        {
            return mpCurrentData.maiStartingTileIDs.Count;
        }
        public virtual int getStartingTileID(int iIndex = 0)
        {
            // An index past the end gives -1, and startingTile passes that straight to
            // game().tile.
            return (iIndex < getNumStartingTiles()) ? mpCurrentData.maiStartingTileIDs[iIndex] : -1;
        }
        public virtual Tile startingTile(int iIndex = 0)
        {
            return game().tile(getStartingTileID(iIndex));
        }
        public virtual bool isStartingTile(int iTileID)
        {
            return mpCurrentData.maiStartingTileIDs.Contains(iTileID);
        }
        public virtual void addStartingTileID(int iTileID)
        {
            // Duplicate tile IDs are ignored, so the list keeps each starting tile once.
            if (!isStartingTile(iTileID))
            {
                updateLastData(DirtyType.maiStartingTileIDs, mpCurrentData.maiStartingTileIDs, ref mpLastUpdateData.maiStartingTileIDs);
                mpCurrentData.maiStartingTileIDs.Add(iTileID);
            }
        }
        /// <summary>
        /// After placement the player has its founder: a leader from its nation, made when it has
        /// none yet.
        /// </summary>
        public virtual void finishMapPlacement()
        {
            // Runs only with characters enabled, a nation set and no current leader. The founder
            // ID is stored before makeLeader, so founder() resolves as soon as the new leader
            // exists.
            if (!hasLeader() && game().isCharacters() && hasNation())
            {
                Character pFounder = game().createCharacter(infos().Globals.FOUNDER_CHARACTER, getPlayer(), TribeType.NONE, getNation(), FamilyType.NONE, infos().Globals.MALE_GENDER, infos().Globals.FOUNDER_AGE);
                updateLastData(DirtyType.miFounderID, mpCurrentData.miFounderID, ref mpLastUpdateData.miFounderID);
                mpCurrentData.miFounderID = pFounder.getID();
                makeLeader(pFounder);
            }
        }

        //
        // TILES, CITIES, UNITS
        //
        public virtual void addTile(int iTileID)
        {
            // Adding a tile already held, or removing one not held (below), is a no-op that marks
            // nothing dirty.
            if (!mpCurrentData.msiTiles.Contains(iTileID))
            {
                updateLastData(DirtyType.msiTiles, mpCurrentData.msiTiles, ref mpLastUpdateData.msiTiles);
                mpCurrentData.msiTiles.Add(iTileID);
            }
        }
        public virtual void removeTile(int iTileID)
        {
            if (mpCurrentData.msiTiles.Contains(iTileID))
            {
                updateLastData(DirtyType.msiTiles, mpCurrentData.msiTiles, ref mpLastUpdateData.msiTiles);
                mpCurrentData.msiTiles.Remove(iTileID);
            }
        }
        public virtual int getNumTiles()
        {
            return mpCurrentData.msiTiles.Count;
        }

        public virtual int getNumCities()
        {
            return mpCurrentData.maiCities.Count;
        }
        public virtual City cityAt(int iIndex)
        {
            return game().city(mpCurrentData.maiCities[iIndex]);
        }
        public virtual void addCity(City pCity)
        {
            // A city already on the list is not added twice.
            if (!mpCurrentData.maiCities.Contains(pCity.getID()))
            {
                updateLastData(DirtyType.maiCities, mpCurrentData.maiCities, ref mpLastUpdateData.maiCities);
                mpCurrentData.maiCities.Add(pCity.getID());
            }
        }
        public virtual int getCapitalCityID()
        {
            return mpCurrentData.miCapitalCityID;
        }
        public virtual City capitalCity()
        {
            return game().city(getCapitalCityID());
        }
        /// <summary>
        /// The capital effect is taken off the old capital before the ID changes and put on the new
        /// one after, since capitalCity() reads the stored ID. The ?. calls cover -1 on either
        /// side.
        /// </summary>
        protected virtual void setCapitalCityID(int iNewValue)
        {
            if (getCapitalCityID() != iNewValue)
            {
                capitalCity()?.changeEffectCityCount(infos().Globals.CAPITAL_EFFECTCITY, -1);
                updateLastData(DirtyType.miCapitalCityID, mpCurrentData.miCapitalCityID, ref mpLastUpdateData.miCapitalCityID);
                mpCurrentData.miCapitalCityID = iNewValue;
                capitalCity()?.changeEffectCityCount(infos().Globals.CAPITAL_EFFECTCITY, 1);
            }
        }
        /// <summary>
        /// A city that no longer resolves gives null, which never equals a family, so it is
        /// skipped. Passing NONE counts the cities that have no family.
        /// </summary>
        public virtual int countFamilyCities(FamilyType eFamily)
        {
            int iCount = 0;
            foreach (int iCityID in mpCurrentData.maiCities)
            {
                if (game().city(iCityID)?.getFamily() == eFamily)
                {
                    iCount++;
                }
            }
            return iCount;
        }
        public virtual bool hasFamilySeatCity(FamilyType eFamily)
        {
            return countFamilyCities(eFamily) > 0;
        }
        /// <summary>
        /// The player's city nearest to pTile, leaving out pSkipCity.
        /// </summary>
        public virtual City findClosestCity(Tile pTile, City pSkipCity)
        {
            // Uses a strict less-than, so on a tie the city earlier in the list wins. With no
            // cities, or only pSkipCity, the result is null.
            City pBest = null;
            int iBestDistance = int.MaxValue;
            foreach (int iCityID in mpCurrentData.maiCities)
            {
                City pCity = game().city(iCityID);
                if (pCity != null && pCity != pSkipCity)
                {
                    int iDistance = pTile.distanceTile(pCity.tile());
                    if (iDistance < iBestDistance)
                    {
                        iBestDistance = iDistance;
                        pBest = pCity;
                    }
                }
            }
            return pBest;
        }

        /// <summary>
        /// A player may found a city for a family of its nation that has not yet started, or for
        /// any family of its nation once it holds cities; the nation must be its own, or the player
        /// may pick its nation with its first city.
        /// </summary>
        public virtual bool canFoundCity(FamilyType eFamily, NationType eNation)
        {
            // A NONE nation skips the nation test, and a NONE family always passes the family
            // test.
            if (eNation != NationType.NONE && !canFoundNation(eNation))
            {
                return false;
            }
            return eFamily == FamilyType.NONE || canFoundCityFamily(eFamily);
        }
        public virtual bool canFoundNation(NationType eNation)
        {
            // With a nation set, only that nation qualifies. Without one, any nation whose info is
            // not disabled does.
            return hasNation() ? getNation() == eNation : !infos().nation(eNation).mbDisabled;
        }
        public virtual bool canFoundCityFamily(FamilyType eFamily)
        {
            // Before the player is founded, any family qualifies. After that, only families
            // already on its list do.
            return mpCurrentData.maeFamilies.Contains(eFamily) || !isFounded();
        }
        /// <summary>
        /// Founds a city on pTile for eFamily; the first city is the capital, and with no nation
        /// yet the player takes eNation.
        /// </summary>
        public virtual City foundCity(Tile pTile, FamilyType eFamily, NationType eNation)
        {
            // The nation is loaded before the city is made. For example, a player with no nation
            // founds with nation N and family F that N lacks: the list becomes N's families, and F
            // is then appended below.
            if (!hasNation() && eNation != NationType.NONE)
            {
                loadNation(eNation);
            }

            City pCity = game().createCity(pTile, getPlayer(), TribeType.NONE, eFamily, CityNameType.NONE);
            addCity(pCity);
            // Only the first city becomes capital, because later cities find the ID already set.
            if (getCapitalCityID() == -1)
            {
                setCapitalCityID(pCity.getID());
            }
            if (eFamily != FamilyType.NONE && !mpCurrentData.maeFamilies.Contains(eFamily))
            {
                updateLastData(DirtyType.maeFamilies, mpCurrentData.maeFamilies, ref mpLastUpdateData.maeFamilies);
                mpCurrentData.maeFamilies.Add(eFamily);
            }
            // The tile is tied to the city only after the city is registered with the player, so
            // the city ID is known.
            pTile.setCityID(pCity.getID());
            pTile.makeCitySiteUsed();
            pTile.setOwner(getPlayer(), TribeType.NONE, pCity.getID());
            // A new city can change goal progress, so goals are flagged for the next updateGoals
            // call.
            markDirtyGoals();
            return pCity;
        }

        public virtual int getNumUnits()
        {
            return mpCurrentData.maiUnits.Count;
        }
        public virtual Unit unitAt(int iIndex)
        {
            return game().unit(mpCurrentData.maiUnits[iIndex]);
        }
        public virtual void addUnit(Unit pUnit)
        {
            if (!mpCurrentData.maiUnits.Contains(pUnit.getID()))
            {
                updateLastData(DirtyType.maiUnits, mpCurrentData.maiUnits, ref mpLastUpdateData.maiUnits);
                mpCurrentData.maiUnits.Add(pUnit.getID());
            }
        }
        public virtual void removeUnit(Unit pUnit)
        {
            if (mpCurrentData.maiUnits.Contains(pUnit.getID()))
            {
                updateLastData(DirtyType.maiUnits, mpCurrentData.maiUnits, ref mpLastUpdateData.maiUnits);
                mpCurrentData.maiUnits.Remove(pUnit.getID());
            }
        }
        /// <summary>
        /// A new unit of the player on pTile; with bTestValid a unit type the game rules out for
        /// this player is not made (null).
        /// </summary>
        public virtual Unit createNewUnit(UnitType eUnit, Tile pTile, bool bTestValid)
        {
            // With bTestValid false, the game's validity test is skipped and the unit is made
            // anyway.
            if (bTestValid && game().isUnitInvalid(eUnit, this))
            {
                return null;
            }
            return game().createUnit(eUnit, pTile, getPlayer(), TribeType.NONE);
        }
        public virtual bool isHideUnitUnlock(UnitType eUnit)
        {
            return infos().unit(eUnit).mbHidden;
        }
        public virtual bool isMultipleWorkersUnlock()
        {
            return false;
        }
        public virtual bool isAgentUnlock()
        {
            return isFounded();
        }
        public virtual bool isStartMusicUnlock()
        {
            return isFounded();
        }

        //
        // YIELDS
        //
        public virtual int getYieldStockpile(YieldType eYield)
        {
            return mpCurrentData.maiYieldStockpile[(int)eYield];
        }
        /// <summary>
        /// Stockpiles are kept in tenths; the whole value rounds down.
        /// </summary>
        public virtual int getYieldStockpileWhole(YieldType eYield)
        {
            // Integer division truncates toward zero. A stored 57 gives 5, -5 gives 0 and -15
            // gives -1.
            return getYieldStockpile(eYield) / 10;
        }
        public virtual void changeYieldStockpileWhole(YieldType eYield, int iChange, bool bShare = false)
        {
            if (iChange != 0)
            {
                updateLastData(DirtyType.maiYieldStockpile, mpCurrentData.maiYieldStockpile, ref mpLastUpdateData.maiYieldStockpile);
                // Whole units are stored as tenths, so a change of 3 adds 30. A change of zero
                // marks nothing.
                mpCurrentData.maiYieldStockpile[(int)eYield] += iChange * 10;
            }
        }
        public virtual int getMoneyWhole()
        {
            return getYieldStockpileWhole(infos().Globals.MONEY_YIELD);
        }
        /// <summary>
        /// Compares whole orders with the cost. act itself subtracts without testing canAct.
        /// </summary>
        public virtual bool canAct(int iCost)
        {
            return getYieldStockpileWhole(infos().Globals.ORDERS_YIELD) >= iCost;
        }
        public virtual void act(int iCost)
        {
            changeYieldStockpileWhole(infos().Globals.ORDERS_YIELD, -iCost, false);
        }
        /// <summary>
        /// The player's net yield per turn: its cities' output less what its units cost.
        /// </summary>
        public virtual int calculateNetYieldAfterUnits(YieldType eYield)
        {
            // Sums the yields of the cities that resolve, then takes off each unit's consumption.
            // Cities yielding 40 with two units consuming 5 each give 30, and the result can be
            // negative.
            int iTotal = 0;
            foreach (int iCityID in mpCurrentData.maiCities)
            {
                City pCity = game().city(iCityID);
                if (pCity != null)
                {
                    iTotal += pCity.calculateYield(eYield);
                }
            }
            foreach (int iUnitID in mpCurrentData.maiUnits)
            {
                Unit pUnit = game().unit(iUnitID);
                if (pUnit != null)
                {
                    iTotal -= pUnit.info().maiYieldConsumption[(int)eYield];
                }
            }
            return iTotal;
        }
        public virtual int getYieldHarvest(Tile pTile, YieldType eYield, Unit pUnit, int iExtra)
        {
            // With no resource on the tile, only iExtra is returned.
            ResourceType eResource = pTile.getResource();
            if (eResource == ResourceType.NONE)
            {
                return iExtra;
            }
            return infos().resource(eResource).maiYieldHarvest[(int)eYield] + iExtra;
        }
        /// <summary>
        /// Giving is possible with enough stockpile; taking only from a player on the same team.
        /// </summary>
        public virtual bool canGiftOrTakeYield(YieldType eYield, PlayerType ePlayer, bool bTake)
        {
            // False for a missing player, for this player itself and for a dead player. Taking
            // needs the same team and at least one whole unit held by the other player; giving
            // needs only one whole unit of our own.
            Player pOther = game().player(ePlayer);
            if (pOther == null || pOther == this || !pOther.isAlive())
            {
                return false;
            }
            if (bTake)
            {
                return pOther.getTeam() == getTeam() && pOther.getYieldStockpileWhole(eYield) > 0;
            }
            return getYieldStockpileWhole(eYield) > 0;
        }
        public virtual void getUnitYieldCost(UnitType eUnit, City pCity, Dictionary<YieldType, int> diYieldCost)
        {
            InfoUnit pInfo = infos().unit(eUnit);
            for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
            {
                // Only yields with a non-zero cost are written, each replacing any earlier entry
                // for that yield. Keys already in the dictionary for zero-cost yields stay as they
                // were.
                int iCost = pInfo.maiYieldCost[(int)eYield];
                if (iCost != 0)
                {
                    diYieldCost[eYield] = iCost;
                }
            }
        }
        public virtual int getUnitBuildCost(UnitType eUnit, City pCity)
        {
            return infos().unit(eUnit).miProduction;
        }
        public virtual void getProjectYieldCost(ProjectType eProject, City pCity, Dictionary<YieldType, int> diYieldCost)
        {
            InfoProject pInfo = infos().project(eProject);
            for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
            {
                int iCost = pInfo.maiYieldCost[(int)eYield];
                if (iCost != 0)
                {
                    diYieldCost[eYield] = iCost;
                }
            }
        }
        public virtual int getSpecialistBuildCost(SpecialistType eSpecialist, City pCity, ImprovementType eImprovement)
        {
            return infos().specialist(eSpecialist).miProduction;
        }

        //
        // LUXURIES AND IMPROVEMENTS
        //
        public virtual int getLuxuryCount(ResourceType eResource)
        {
            return mpCurrentData.maiLuxuryCount[(int)eResource];
        }
        /// <summary>
        /// Changing the count does not touch the cities; testLuxuryCount removes a luxury that has
        /// run out.
        /// </summary>
        public virtual void changeLuxuryCount(ResourceType eResource, int iChange)
        {
            if (iChange != 0)
            {
                updateLastData(DirtyType.maiLuxuryCount, mpCurrentData.maiLuxuryCount, ref mpLastUpdateData.maiLuxuryCount);
                mpCurrentData.maiLuxuryCount[(int)eResource] += iChange;
            }
        }
        /// <summary>
        /// A luxury the player no longer holds is taken back from every city that was given it.
        /// </summary>
        public virtual void testLuxuryCount(ResourceType eResource)
        {
            // Uses ≤ 0, so a negative count also clears the luxury. A luxury turn of -1 marks a
            // city that was never given it.
            if (getLuxuryCount(eResource) <= 0)
            {
                foreach (int iCityID in mpCurrentData.maiCities)
                {
                    City pCity = game().city(iCityID);
                    if (pCity != null && pCity.getLuxuryTurn(eResource) != -1)
                    {
                        pCity.clearLuxuryTurn(eResource);
                    }
                }
            }
        }
        public virtual bool isPlayerLuxury(PlayerType ePlayer, ResourceType eResource)
        {
            Player pOther = game().player(ePlayer);
            // True for any player on the same team that holds the luxury, including this player
            // itself.
            return pOther != null && pOther.getLuxuryCount(eResource) > 0 && pOther.getTeam() == getTeam();
        }
        public virtual bool isFamilyLuxury(FamilyType eFamily, ResourceType eResource)
        {
            foreach (int iCityID in mpCurrentData.maiCities)
            {
                City pCity = game().city(iCityID);
                if (pCity != null && pCity.getFamily() == eFamily && pCity.getLuxuryTurn(eResource) != -1)
                {
                    return true;
                }
            }
            return false;
        }
        public virtual bool isTribeLuxury(TribeType eTribe, ResourceType eResource)
        {
            return game().getTribeAlly(eTribe) == getPlayer() && getLuxuryCount(eResource) > 0;
        }
        public virtual bool canTradeFamilyLuxury(FamilyType eFamily, ResourceType eResource, bool bTestEnabled, bool bTestCost = false)
        {
            // The family must belong to this player and not already be supplied. Only with
            // bTestEnabled must the player also hold the luxury.
            if (!mpCurrentData.maeFamilies.Contains(eFamily) || isFamilyLuxury(eFamily, eResource))
            {
                return false;
            }
            return !bTestEnabled || getLuxuryCount(eResource) > 0;
        }
        public virtual void changeImprovementCount(ImprovementType eImprovement, int iChange)
        {
            if (iChange != 0)
            {
                updateLastData(DirtyType.maiImprovementCount, mpCurrentData.maiImprovementCount, ref mpLastUpdateData.maiImprovementCount);
                mpCurrentData.maiImprovementCount[(int)eImprovement] += iChange;
            }
        }

        //
        // RELIGION
        //
        public virtual ReligionType getStateReligion()
        {
            return mpCurrentData.meStateReligion;
        }
        public virtual bool hasStateReligion()
        {
            return getStateReligion() != ReligionType.NONE;
        }
        public virtual void setStateReligion(ReligionType eReligion)
        {
            if (getStateReligion() != eReligion)
            {
                // City effects are removed under the old religion and re-added under the new one.
                // Opinions are then recomputed, since being the state religion adds 100 to a
                // religion's rate.
                resetAllCityEffect(-1);
                updateLastData(DirtyType.meStateReligion, mpCurrentData.meStateReligion, ref mpLastUpdateData.meStateReligion);
                mpCurrentData.meStateReligion = eReligion;
                resetAllCityEffect(1);
                updateReligionOpinionAll();
            }
        }
        /// <summary>
        /// Takes off (-1) or puts back (1) the effects of each of the player's cities.
        /// </summary>
        protected virtual void resetAllCityEffect(int iChange)
        {
            for (int i = 0; i < getNumCities(); i++)
            {
                cityAt(i).resetAllCityEffect(iChange);
            }
        }
        public virtual int getReligionCount(ReligionType eReligion)
        {
            return mpCurrentData.maiReligionCount[(int)eReligion];
        }
        public virtual void changeReligionCount(ReligionType eReligion, int iChange)
        {
            if (iChange != 0)
            {
                updateLastData(DirtyType.maiReligionCount, mpCurrentData.maiReligionCount, ref mpLastUpdateData.maiReligionCount);
                mpCurrentData.maiReligionCount[(int)eReligion] += iChange;
                // Changing a religion's count refreshes only that religion's opinion.
                updateReligionOpinion(eReligion);
            }
        }
        /// <summary>
        /// A theology can be established for the state religion once it is founded and lacks it.
        /// </summary>
        public virtual bool canEstablishTheology(ReligionType eReligion, TheologyType eTheology)
        {
            return getStateReligion() == eReligion && game().isReligionFounded(eReligion) && !game().isReligionTheology(eReligion, eTheology);
        }
        /// <summary>
        /// The religion of a family: that of its seat city's governor's faith, else the state
        /// religion.
        /// </summary>
        public virtual ReligionType getFamilyReligion(FamilyType eFamily)
        {
            // Reads the current family head. A head with a religion gives that religion; otherwise
            // the state religion is used, which may itself be NONE.
            Character pHead = familyHead(eFamily);
            if (pHead != null && pHead.getReligion() != ReligionType.NONE)
            {
                return pHead.getReligion();
            }
            return getStateReligion();
        }
        public virtual int getReligionOpinionRate(ReligionType eReligion)
        {
            return mpCurrentData.maiReligionOpinionRate[(int)eReligion];
        }
        /// <summary>
        /// A religion thinks well of the player the more of its cities hold it, and best when it
        /// is the state religion.
        /// </summary>
        public virtual void updateReligionOpinion(ReligionType eReligion)
        {
            // Ten per city count plus 100 for the state religion. A count of 3 gives 130 as the
            // state religion and 30 otherwise.
            int iRate = getReligionCount(eReligion) * 10 + ((getStateReligion() == eReligion) ? 100 : 0);
            if (getReligionOpinionRate(eReligion) != iRate)
            {
                // The cities hold the effect of the state religion's opinion level, so it is taken
                // off and put back around the change.
                bool bStateReligion = (getStateReligion() == eReligion);
                if (bStateReligion)
                {
                    resetAllCityEffect(-1);
                }
                updateLastData(DirtyType.maiReligionOpinionRate, mpCurrentData.maiReligionOpinionRate, ref mpLastUpdateData.maiReligionOpinionRate);
                mpCurrentData.maiReligionOpinionRate[(int)eReligion] = iRate;
                if (bStateReligion)
                {
                    resetAllCityEffect(1);
                }
            }
        }
        public virtual void updateReligionOpinionAll()
        {
            for (ReligionType eReligion = 0; eReligion < infos().religionsNum(); eReligion++)
            {
                updateReligionOpinion(eReligion);
            }
        }
        public virtual OpinionReligionType getReligionOpinion(ReligionType eReligion)
        {
            int iLevels = (int)infos().opinionReligionsNum();
            if (iLevels == 0)
            {
                return OpinionReligionType.NONE;
            }
            // The rate is divided by 50 and clamped to the levels that exist. 130 gives level 2
            // when there are at least three levels and level 1 when there are two; with no levels
            // the result is NONE.
            return (OpinionReligionType)Math.Max(0, Math.Min(iLevels - 1, getReligionOpinionRate(eReligion) / 50));
        }

        //
        // FAMILIES
        //
        public virtual int getNumFamilies()
        {
            return mpCurrentData.maeFamilies.Count;
        }
        public virtual FamilyType getFamilyAt(int iIndex)
        {
            return mpCurrentData.maeFamilies[iIndex];
        }
        public virtual bool isFamilyStarted(FamilyType eFamily)
        {
            // Uses the same test as hasFamilySeatCity: at least one city of the family.
            return countFamilyCities(eFamily) > 0;
        }
        public virtual int getFamilyHeadID(FamilyType eFamily)
        {
            return mpCurrentData.maiFamilyHeadID[(int)eFamily];
        }
        public virtual Character familyHead(FamilyType eFamily)
        {
            return game().character(getFamilyHeadID(eFamily));
        }
        /// <summary>
        /// The oldest living adult of the family who may head it becomes its head.
        /// </summary>
        public virtual void updateFamilyHead(FamilyType eFamily)
        {
            Character pOldHead = familyHead(eFamily);
            Character pBest = null;
            // The search leaves out the current head. Ties keep the first candidate in court
            // order, because the age comparison is strict.
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                Character pLoop = game().character(iCharacterID);
                if (pLoop != null && pLoop != pOldHead && pLoop.isAlive() && pLoop.isAdult() && pLoop.getFamily() == eFamily && !pLoop.isLeader() && !pLoop.hasTraitNoFamilyHead())
                {
                    if (pBest == null || pLoop.getAge() > pBest.getAge())
                    {
                        pBest = pLoop;
                    }
                }
            }
            // A head who is alive and still this player's is kept. Otherwise the slot gets the
            // oldest candidate, or -1 when there is none, and this write happens even when the
            // slot was already -1.
            if (pOldHead != null && (pBest == null || pOldHead.isAlive()) && pOldHead.getPlayer() == getPlayer() && pOldHead.isAlive())
            {
                return;
            }
            updateLastData(DirtyType.maiFamilyHeadID, mpCurrentData.maiFamilyHeadID, ref mpLastUpdateData.maiFamilyHeadID);
            mpCurrentData.maiFamilyHeadID[(int)eFamily] = pBest?.getID() ?? -1;
            // The replaced head, if any, is told it once headed eFamily.
            pOldHead?.setWasFamilyHead(eFamily);
        }
        public virtual int getFamilyOpinionRate(FamilyType eFamily)
        {
            return mpCurrentData.maiFamilyOpinionRate[(int)eFamily];
        }
        public virtual bool hasFamilyOpinionValues(FamilyType eFamily)
        {
            return mpCurrentData.maeFamilies.Contains(eFamily) && isFamilyStarted(eFamily);
        }
        /// <summary>
        /// A family's opinion grows with its cities and its members in posts.
        /// </summary>
        public virtual void updateFamilyOpinion(FamilyType eFamily)
        {
            if (eFamily == FamilyType.NONE)
            {
                return;
            }
            // Twenty per family city plus twenty per living member holding a job. Two cities and
            // one member in a job give 60.
            int iRate = countFamilyCities(eFamily) * 20;
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                Character pLoop = game().character(iCharacterID);
                if (pLoop != null && pLoop.isAlive() && pLoop.getFamily() == eFamily && pLoop.isJob())
                {
                    iRate += 20;
                }
            }
            if (getFamilyOpinionRate(eFamily) != iRate)
            {
                updateLastData(DirtyType.maiFamilyOpinionRate, mpCurrentData.maiFamilyOpinionRate, ref mpLastUpdateData.maiFamilyOpinionRate);
                mpCurrentData.maiFamilyOpinionRate[(int)eFamily] = iRate;
            }
        }
        public virtual void updateFamilyOpinionAll()
        {
            foreach (FamilyType eFamily in mpCurrentData.maeFamilies)
            {
                updateFamilyOpinion(eFamily);
            }
        }
        /// <summary>
        /// The highest opinion level whose threshold the rate reaches.
        /// </summary>
        public virtual OpinionFamilyType getFamilyOpinion(FamilyType eFamily)
        {
            OpinionFamilyType eBest = OpinionFamilyType.NONE;
            // Every level is checked, and the last one in infos order whose threshold the rate
            // meets wins. A rate below all thresholds gives NONE.
            for (OpinionFamilyType eLoop = 0; eLoop < infos().opinionFamiliesNum(); eLoop++)
            {
                if (getFamilyOpinionRate(eFamily) >= infos().opinionFamily(eLoop).miThreshold)
                {
                    eBest = eLoop;
                }
            }
            return eBest;
        }

        //
        // TRIBES
        //
        public virtual int getTribeOpinionRate(TribeType eTribe)
        {
            return mpCurrentData.maiTribeOpinionRate[(int)eTribe];
        }
        /// <summary>
        /// A tribe's opinion is known once the player has met it.
        /// </summary>
        public virtual bool calculateTribeOpinionRate(TribeType eTribe, ref int iRate)
        {
            // Always copies the stored rate into iRate. The return value only says whether the
            // tribe is alive.
            iRate = getTribeOpinionRate(eTribe);
            return game().isTribeAlive(eTribe);
        }
        public virtual OpinionTribeType calculateTribeOpinion(TribeType eTribe)
        {
            OpinionTribeType eBest = OpinionTribeType.NONE;
            for (OpinionTribeType eLoop = 0; eLoop < infos().opinionTribesNum(); eLoop++)
            {
                if (getTribeOpinionRate(eTribe) >= infos().opinionTribe(eLoop).miThreshold)
                {
                    eBest = eLoop;
                }
            }
            return eBest;
        }
        public virtual InfoOpinionTribe tribeOpinion(TribeType eTribe)
        {
            OpinionTribeType eOpinion = calculateTribeOpinion(eTribe);
            // When no level is reached, the first opinion level's info is returned instead of
            // null.
            return (eOpinion == OpinionTribeType.NONE) ? infos().opinionTribe(0) : infos().opinionTribe(eOpinion);
        }

        //
        // CHARACTERS
        //
        public virtual void addCharacter(int iCharacterID)
        {
            if (!mpCurrentData.maiCharacters.Contains(iCharacterID))
            {
                updateLastData(DirtyType.maiCharacters, mpCurrentData.maiCharacters, ref mpLastUpdateData.maiCharacters);
                mpCurrentData.maiCharacters.Add(iCharacterID);
            }
        }
        public virtual void removeCharacter(int iCharacterID)
        {
            if (mpCurrentData.maiCharacters.Contains(iCharacterID))
            {
                updateLastData(DirtyType.maiCharacters, mpCurrentData.maiCharacters, ref mpLastUpdateData.maiCharacters);
                mpCurrentData.maiCharacters.Remove(iCharacterID);
            }
        }
        /// <summary>
        /// Appends to the caller's list without clearing it first.
        /// </summary>
        public virtual void getActiveCharacters(List<int> aiCharacters)
        {
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                Character pCharacter = game().character(iCharacterID);
                if (pCharacter != null && pCharacter.isAlive())
                {
                    aiCharacters.Add(iCharacterID);
                }
            }
        }
        public virtual Character founder()
        {
            return game().character(mpCurrentData.miFounderID);
        }

        public virtual int getNumLeaders()
        {
            return mpCurrentData.maiLeaders.Count;
        }
        public virtual Character leaderAtIndex(int iIndex)
        {
            return game().character(mpCurrentData.maiLeaders[iIndex]);
        }
        public virtual Character leader()
        {
            if (getNumLeaders() == 0)
            {
                return null;
            }
            // The current leader is the last entry. An abdicated last leader gives null and does
            // not fall back to an earlier entry.
            Character pLeader = leaderAtIndex(getNumLeaders() - 1);
            return (pLeader != null && !pLeader.isAbdicated()) ? pLeader : null;
        }
        public virtual bool hasLeader()
        {
            return leader() != null;
        }
        protected virtual void makeLeader(Character pCharacter)
        {
            updateLastData(DirtyType.maiLeaders, mpCurrentData.maiLeaders, ref mpLastUpdateData.maiLeaders);
            // Appends the new leader and stamps its leader turn. Every court member's royal status
            // is then refreshed, a chosen heir who just took the throne is cleared, the succession
            // is rebuilt without the new leader, and the game updates all leader opinions.
            mpCurrentData.maiLeaders.Add(pCharacter.getID());
            pCharacter.setLeaderTurn(game().getTurn());
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                game().character(iCharacterID)?.updateRoyal();
            }
            if (getChosenHeirID() == pCharacter.getID())
            {
                clearChosenHeir();
            }
            updateSuccession();
            game().updateLeaderOpinionAll();
        }
        /// <summary>
        /// The first eligible successor becomes leader.
        /// </summary>
        public virtual void chooseNextLeader()
        {
            // Rebuilds the line first, so the choice reflects the current court. When no one is
            // eligible, nothing changes.
            updateSuccession();
            foreach (int iCharacterID in mpCurrentData.maiSuccession)
            {
                Character pCharacter = game().character(iCharacterID);
                if (pCharacter != null && pCharacter.isLeaderEligible(getPlayer()))
                {
                    makeLeader(pCharacter);
                    return;
                }
            }
        }
        public virtual List<int> getSuccession()
        {
            return mpCurrentData.maiSuccession;
        }
        public virtual Character heir()
        {
            // The heir is the head of the line, which is the chosen heir whenever that heir is
            // eligible.
            return (mpCurrentData.maiSuccession.Count > 0) ? game().character(mpCurrentData.maiSuccession[0]) : null;
        }
        public virtual int getChosenHeirID()
        {
            return mpCurrentData.miChosenHeirID;
        }
        public virtual void clearChosenHeir()
        {
            if (getChosenHeirID() != -1)
            {
                updateLastData(DirtyType.miChosenHeirID, mpCurrentData.miChosenHeirID, ref mpLastUpdateData.miChosenHeirID);
                mpCurrentData.miChosenHeirID = -1;
            }
        }
        /// <summary>
        /// The line of succession: the chosen heir first, then the leader's living children
        /// oldest first, then the other eligible characters of the court oldest first.
        /// </summary>
        public virtual void updateSuccession()
        {
            List<int> aiSuccession = new List<int>();
            Character pLeader = leader();

            // An eligible chosen heir always comes first and is kept out of the sorted candidates
            // below.
            Character pChosen = game().character(getChosenHeirID());
            if (pChosen != null && pChosen.isLeaderEligible(getPlayer()))
            {
                aiSuccession.Add(pChosen.getID());
            }

            List<Character> apCandidates = new List<Character>();
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                Character pLoop = game().character(iCharacterID);
                if (pLoop != null && pLoop != pLeader && pLoop.isLeaderEligible(getPlayer()) && !aiSuccession.Contains(iCharacterID))
                {
                    apCandidates.Add(pLoop);
                }
            }
            // The leader's children come before other candidates, then older before younger, then
            // the lower ID. A child aged 20 comes before a non-child aged 40, and two non-children
            // aged 30 with IDs 7 and 5 give 5 first.
            apCandidates.Sort((a, b) =>
            {
                bool bChildA = pLeader != null && a.isChildOf(pLeader);
                bool bChildB = pLeader != null && b.isChildOf(pLeader);
                if (bChildA != bChildB)
                {
                    return bChildA ? -1 : 1;
                }
                int iAge = b.getAge().CompareTo(a.getAge());
                return (iAge != 0) ? iAge : a.getID().CompareTo(b.getID());
            });
            foreach (Character pLoop in apCandidates)
            {
                aiSuccession.Add(pLoop.getID());
            }

            // The line is compared entry by entry, so rebuilding an unchanged line marks nothing
            // dirty.
            bool bSame = aiSuccession.Count == mpCurrentData.maiSuccession.Count;
            for (int i = 0; bSame && i < aiSuccession.Count; i++)
            {
                bSame = aiSuccession[i] == mpCurrentData.maiSuccession[i];
            }
            if (!bSame)
            {
                updateLastData(DirtyType.maiSuccession, mpCurrentData.maiSuccession, ref mpLastUpdateData.maiSuccession);
                mpCurrentData.maiSuccession.Clear();
                mpCurrentData.maiSuccession.AddRange(aiSuccession);
            }
        }
        public virtual void incrementLeaderStat(StatType eStat)
        {
            if (eStat == StatType.NONE)
            {
                return;
            }
            updateLastData(DirtyType.maiLeaderStat, mpCurrentData.maiLeaderStat, ref mpLastUpdateData.maiLeaderStat);
            // Raises both the player's tally and the current leader's own stat. With no leader,
            // only the player's tally moves.
            mpCurrentData.maiLeaderStat[(int)eStat]++;
            Character pLeader = leader();
            pLeader?.loadStat(eStat, pLeader.getStat(eStat) + 1);
        }

        public virtual int getCouncilCharacter(CouncilType eCouncil)
        {
            return mpCurrentData.maiCouncilCharacter[(int)eCouncil];
        }
        public virtual Character councilCharacter(CouncilType eCouncil)
        {
            return game().character(getCouncilCharacter(eCouncil));
        }
        public virtual void setCouncilCharacter(CouncilType eCouncil, int iCharacterID)
        {
            if (getCouncilCharacter(eCouncil) != iCharacterID)
            {
                updateLastData(DirtyType.maiCouncilCharacter, mpCurrentData.maiCouncilCharacter, ref mpLastUpdateData.maiCouncilCharacter);
                mpCurrentData.maiCouncilCharacter[(int)eCouncil] = iCharacterID;
                // A council change can affect goals, so they are flagged.
                markDirtyGoals();
            }
        }
        /// <summary>
        /// A seat can be filled when it is empty (or its holder is dead) and someone may take it.
        /// </summary>
        public virtual bool canMakeCouncil(CouncilType eCouncil)
        {
            // A dead holder counts as an empty seat. The candidate list is borrowed from
            // CollectionCache for the using block only.
            Character pHolder = councilCharacter(eCouncil);
            if (pHolder != null && pHolder.isAlive())
            {
                return false;
            }
            using (var pListScope = CollectionCache.GetListScoped<int>())
            {
                buildCouncilList(eCouncil, pListScope.Value);
                return pListScope.Value.Count > 0;
            }
        }
        /// <summary>
        /// The characters who may sit on the council: living adults of the court without a job.
        /// </summary>
        public virtual void buildCouncilList(CouncilType eCouncil, List<int> aiCharacters)
        {
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                Character pLoop = game().character(iCharacterID);
                // Living adults who are neither the leader nor in a job qualify.
                if (pLoop != null && pLoop.isAlive() && pLoop.isAdult() && !pLoop.isLeader() && !pLoop.isJob())
                {
                    aiCharacters.Add(iCharacterID);
                }
            }
        }
        public virtual void buildGovernorList(City pCity, List<int> aiCharacters)
        {
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                Character pLoop = game().character(iCharacterID);
                if (pLoop != null && pLoop.canMakeGovernor(pCity))
                {
                    aiCharacters.Add(iCharacterID);
                }
            }
        }
        /// <summary>
        /// Characters who may be agents in pCity; with bJobValid those already in a post count
        /// too.
        /// </summary>
        public virtual void buildAgentList(City pCity, List<int> aiCharacters, bool bJobValid)
        {
            foreach (int iCharacterID in mpCurrentData.maiCharacters)
            {
                Character pLoop = game().character(iCharacterID);
                if (pLoop == null)
                {
                    continue;
                }
                // The second branch applies only to cities of another player. It admits living,
                // adult non-leaders whom canMakeAgent turned down.
                if (pLoop.canMakeAgent(pCity) || (bJobValid && pLoop.isAlive() && pLoop.isAdult() && !pLoop.isLeader() && pCity.getPlayer() != getPlayer()))
                {
                    aiCharacters.Add(iCharacterID);
                }
            }
        }

        public virtual int getCharacterOpinionRate(Character pCharacter)
        {
            return mpCurrentData.mdCharacterOpinionRate.TryGetValue(pCharacter.getID(), out int iRate) ? iRate : 0;
        }
        /// <summary>
        /// A character thinks better of its player for a post, for being of the leader's family
        /// and for sharing the state religion.
        /// </summary>
        public virtual void updateCharacterOpinion(Character pCharacter)
        {
            // Twenty each for holding a job, for sharing the leader's family and for sharing the
            // state religion. All three give 60.
            int iRate = 0;
            if (pCharacter.isJob())
            {
                iRate += 20;
            }
            if (leader() != null && pCharacter.getFamily() == leader().getFamily())
            {
                iRate += 20;
            }
            if (hasStateReligion() && pCharacter.getReligion() == getStateReligion())
            {
                iRate += 20;
            }
            // Also writes when the character has no entry yet, so a rate of 0 still gets stored.
            if (getCharacterOpinionRate(pCharacter) != iRate || !mpCurrentData.mdCharacterOpinionRate.ContainsKey(pCharacter.getID()))
            {
                updateLastData(DirtyType.mdCharacterOpinionRate, mpCurrentData.mdCharacterOpinionRate, ref mpLastUpdateData.mdCharacterOpinionRate);
                mpCurrentData.mdCharacterOpinionRate[pCharacter.getID()] = iRate;
            }
        }
        public virtual void updateCharacterOpinionAll()
        {
            // Iterates a copy of the court list, so changes to the list during the loop cannot
            // break the enumeration.
            foreach (int iCharacterID in new List<int>(mpCurrentData.maiCharacters))
            {
                Character pCharacter = game().character(iCharacterID);
                if (pCharacter != null && pCharacter.isAlive())
                {
                    updateCharacterOpinion(pCharacter);
                }
            }
        }
        public virtual OpinionCharacterType getCharacterOpinion(Character pCharacter)
        {
            int iLevels = (int)infos().opinionCharactersNum();
            if (pCharacter == null || iLevels == 0)
            {
                return OpinionCharacterType.NONE;
            }
            // The rate is divided by 20 and clamped to the levels that exist. A rate of 60 gives
            // level 3 when there are at least four levels.
            return (OpinionCharacterType)Math.Max(0, Math.Min(iLevels - 1, getCharacterOpinionRate(pCharacter) / 20));
        }

        //
        // MISSIONS
        //
        public virtual InfoMission getCharacterMission(Character pCharacter)
        {
            if (pCharacter != null && mpCurrentData.mdCharacterMissions.TryGetValue(pCharacter.getID(), out int iMission))
            {
                return infos().mission((MissionType)iMission);
            }
            return null;
        }
        public virtual bool hasCharacterMissionAny(Character pCharacter)
        {
            return getCharacterMission(pCharacter) != null;
        }
        public virtual bool isCharacterMissionTarget(MissionType eMission, string zTarget)
        {
            // zTarget is parsed as a character ID, and text that is not a number looks up key -1.
            // The matching mission must also be of type eMission.
            return mpCurrentData.mdCharacterMissions.ContainsKey(int.TryParse(zTarget, out int iID) ? iID : -1) && getCharacterMission(game().character(iID))?.meType == eMission;
        }
        /// <summary>
        /// A mission may be started when it is not disabled, its subjects are valid and the
        /// character (when one goes) is free.
        /// </summary>
        public virtual bool canStartMission(MissionType eMission, Character pCharacter, string zTarget, bool bTestEnabled = true, bool bTestCost = true, bool bTestCharacter = true)
        {
            InfoMission pInfo = infos().mission(eMission);
            // Checks run in this order: disabled mission, then a busy or dead character, then the
            // subjects, then the cost. bTestCharacter false skips the character check.
            if (pInfo.mbDisabled)
            {
                return false;
            }
            if (bTestCharacter && pCharacter != null && (hasCharacterMissionAny(pCharacter) || !pCharacter.isAlive()))
            {
                return false;
            }
            if (!isMissionSubjectsValid(eMission, pCharacter, zTarget))
            {
                return false;
            }
            return !bTestEnabled || testMissionEnabled(eMission, pCharacter, zTarget);
        }
        public virtual bool testMissionEnabled(MissionType eMission, Character pCharacter, string zTarget)
        {
            // Enabled means only that the player has the orders to pay the mission's cost.
            return canAct(infos().mission(eMission).miCost);
        }
        public virtual bool isMissionSubjectsValid(MissionType eMission, Character pCharacter, string zTarget, bool bTestEnabled = false)
        {
            InfoMission pInfo = infos().mission(eMission);
            // A mission with a target subject only needs a non-empty zTarget; nothing further
            // about it is tested here.
            return pInfo.meSubjectTarget == SubjectType.NONE || !string.IsNullOrEmpty(zTarget);
        }
        /// <summary>
        /// Missions whose character is dead or gone are dropped.
        /// </summary>
        public virtual void verifyMissions()
        {
            // Keys are collected first and removed afterwards, because a dictionary cannot change
            // while it is being enumerated. A character of another player is dropped too.
            List<int> aiRemove = new List<int>();
            foreach (KeyValuePair<int, int> pMission in mpCurrentData.mdCharacterMissions)
            {
                Character pCharacter = game().character(pMission.Key);
                if (pCharacter == null || !pCharacter.isAlive() || pCharacter.getPlayer() != getPlayer())
                {
                    aiRemove.Add(pMission.Key);
                }
            }
            if (aiRemove.Count > 0)
            {
                updateLastData(DirtyType.mdCharacterMissions, mpCurrentData.mdCharacterMissions, ref mpLastUpdateData.mdCharacterMissions);
                foreach (int iID in aiRemove)
                {
                    mpCurrentData.mdCharacterMissions.Remove(iID);
                }
            }
        }

        /// <summary>
        /// Whether a character fits a subject of a mission or event.
        /// </summary>
        public virtual bool isValidSubjectCharacter(SubjectType eSubject, Character pCharacter)
        {
            if (eSubject == SubjectType.NONE)
            {
                return true;
            }
            // A NONE subject accepts anything. Otherwise the character must be alive and the
            // subject's class must be the character subject class.
            return pCharacter != null && pCharacter.isAlive() && infos().subject(eSubject).meClass == infos().Globals.CHARACTER_SUBJECTCLASS;
        }
        public virtual bool isValidSubjectFamily(SubjectType eSubject, FamilyType eFamily)
        {
            if (eSubject == SubjectType.NONE)
            {
                return true;
            }
            return eFamily != FamilyType.NONE && mpCurrentData.maeFamilies.Contains(eFamily) && infos().subject(eSubject).meClass == infos().Globals.FAMILY_SUBJECTCLASS;
        }
        public virtual bool isValidSubjectReligion(SubjectType eSubject, ReligionType eReligion)
        {
            if (eSubject == SubjectType.NONE)
            {
                return true;
            }
            return eReligion != ReligionType.NONE && game().isReligionFounded(eReligion) && infos().subject(eSubject).meClass == infos().Globals.RELIGION_SUBJECTCLASS;
        }

        //
        // EVENTS AND BONUSES
        //
        /// <summary>
        /// Gives the bonus's yields to the player and writes what it gave into pBuilder.
        /// </summary>
        public virtual void doBonus(BonusType eBonus, TextBuilder pBuilder = null, object data1 = null, object data2 = null, object data3 = null)
        {
            if (eBonus == BonusType.NONE)
            {
                return;
            }
            InfoBonus pInfo = infos().bonus(eBonus);
            for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
            {
                // Each non-zero bonus yield goes in as whole units through
                // changeYieldStockpileWhole, and is described in pBuilder when one is given.
                int iYield = pInfo.maiYields[(int)eYield];
                if (iYield != 0)
                {
                    changeYieldStockpileWhole(eYield, iYield, false);
                    pBuilder?.Add(HelpText.concatenate(HelpText.buildYieldTextVariable(iYield, true, false, 1), HelpText.buildYieldIconLinkVariable(eYield)));
                }
            }
        }
        /// <summary>
        /// Offers the first event story of this trigger that the player may see, with the object
        /// that set it off as its first subject.
        /// </summary>
        public virtual void doEventTrigger(EventTriggerType eTrigger, object pSubject, object pData = null)
        {
            // Non-human players get no events. Only the first story in EventStoryType order with
            // this trigger is pushed.
            if (eTrigger == EventTriggerType.NONE || !isHuman())
            {
                return;
            }
            for (EventStoryType eStory = 0; eStory < infos().eventStoriesNum(); eStory++)
            {
                InfoEventStory pInfo = infos().eventStory(eStory);
                if (pInfo.meTrigger == eTrigger)
                {
                    List<string> azSubjects = new List<string>();
                    // A character or city subject is passed as its ID in text. Any other object
                    // leaves the subject list empty.
                    if (pSubject is Character pCharacter)
                    {
                        azSubjects.Add(pCharacter.getID().ToString());
                    }
                    else if (pSubject is City pCity)
                    {
                        azSubjects.Add(pCity.getID().ToString());
                    }
                    pushDecisionDataNext(new EventStoryDecision(eStory, pInfo.maeOptions, azSubjects));
                    return;
                }
            }
        }
        public virtual void getEventStoryDecisionSubjects(EventStoryDecision pDecision, List<object> apSubjects)
        {
            apSubjects.Add(this);
        }
        public virtual bool isValidEventOptionSubjects(EventStoryType eEventStory, EventOptionType eOption, List<object> apSubjects, bool bTestEnabled)
        {
            return apSubjects.Count > 0 && !apSubjects.Contains(null);
        }
        public virtual bool isAchievementComplete(AchievementType eAchievement)
        {
            return mpCurrentData.mseAchievements.Contains(eAchievement);
        }

        //
        // DECISIONS AND MESSAGES
        //
        public virtual int getNumDecisions()
        {
            return mlDecisions.Count;
        }
        public virtual DecisionData getDecisionData(int iID)
        {
            foreach (DecisionData pDecision in mlDecisions)
            {
                if (pDecision.miID == iID)
                {
                    return pDecision;
                }
            }
            return null;
        }
        public virtual DecisionData getDecisionAt(int iIndex)
        {
            return mlDecisions[iIndex];
        }
        public virtual void pushDecisionDataNext(DecisionData pDecision)
        {
            // Each decision gets its ID when it is pushed, and IDs are never reused.
            pDecision.miID = miNextDecisionID++;
            mlDecisions.Add(pDecision);
        }
        public virtual bool isDecisionValid(DecisionData pDecision, bool bTestEnabled)
        {
            return pDecision != null && mlDecisions.Contains(pDecision);
        }
        public virtual void clientRemoveDecisionType(DecisionType eType)
        {
            // Removes every queued decision of the given type.
            mlDecisions.RemoveAll(x => x.meType == eType);
        }
        public virtual void addTurnSummary(string zText)
        {
            mlzTurnSummary.Add(zText);
        }
        public virtual void pushLogData(string zText, GameLogType eType, int iData = -1)
        {
            mlLogData.Add(PairStruct.Create(zText, eType));
        }
        public virtual void pushNextPopupText(string zText, bool bForce, CIQEventType eEvent)
        {
            mlzPopupText.Add(zText);
        }
        public virtual List<string> getTurnSummary()
        {
            return mlzTurnSummary;
        }
        public virtual List<PairStruct<string, GameLogType>> getLogData()
        {
            return mlLogData;
        }
        /// <summary>
        /// Pings are shown in the player panel, which is redrawn.
        /// </summary>
        public virtual void updatePings()
        {
            // Each link in the chain may be null, and the redraw is then skipped.
            game().manager()?.UI?.makeDirty(WelmeZa.ClientCore.ClientUI.DirtyType.PLAYER_PANEL);
        }
        public virtual bool isCharacterIgnoreReminder(int iCharacterID)
        {
            return mpCurrentData.msiIgnoreReminderCharacters.Contains(iCharacterID);
        }
        public virtual bool isCityIgnoreReminder(int iCityID)
        {
            return mpCurrentData.msiIgnoreReminderCities.Contains(iCityID);
        }
        public virtual bool isCouncilIgnoreReminder(CouncilType eCouncil)
        {
            return mpCurrentData.mseIgnoreReminderCouncils.Contains(eCouncil);
        }
        public virtual bool canSkipAmbition()
        {
            return true;
        }

        //
        // GOALS
        //
        public virtual void markDirtyGoals()
        {
            mbDirtyGoals = true;
        }
        /// <summary>
        /// Goals are re-checked when something they depend on changed (or when forced); a
        /// finished goal's achievement is recorded.
        /// </summary>
        public virtual void updateGoals(bool bForce)
        {
            // Without bForce, a clean flag makes this a no-op. The flag is cleared before the AI
            // runs.
            if (!bForce && !mbDirtyGoals)
            {
                return;
            }
            mbDirtyGoals = false;
            AI?.updateGoals();
        }

        //
        // TECH
        //
        public virtual TechType getTechResearching()
        {
            return mpCurrentData.meTechResearching;
        }
        public virtual void setTechResearching(TechType eTech)
        {
            if (getTechResearching() != eTech)
            {
                updateLastData(DirtyType.meTechResearching, mpCurrentData.meTechResearching, ref mpLastUpdateData.meTechResearching);
                mpCurrentData.meTechResearching = eTech;
            }
        }
        public virtual bool isTechAcquired(TechType eTech)
        {
            return mpCurrentData.mabTechAcquired[(int)eTech];
        }
        public virtual bool isTechTarget(TechType eTech)
        {
            return mpCurrentData.mabTechTarget[(int)eTech];
        }
        /// <summary>
        /// A tech is available once all its prerequisites are acquired.
        /// </summary>
        public virtual bool isTechAvailable(TechType eTech)
        {
            // An acquired tech is never available. A tech with no prerequisites is available from
            // the start.
            if (isTechAcquired(eTech))
            {
                return false;
            }
            foreach (TechType ePrereq in infos().tech(eTech).maeTechPrereq)
            {
                if (!isTechAcquired(ePrereq))
                {
                    return false;
                }
            }
            return true;
        }
        public virtual bool isTechRedraw()
        {
            return mpCurrentData.mbTechRedraw;
        }
        public virtual bool canTechRedraw()
        {
            // A redraw is allowed only once and only while research needs choosing.
            return !isTechRedraw() && shouldChooseResearch();
        }
        public virtual bool shouldChooseResearch()
        {
            // Research needs choosing when nothing is being researched and at least one tech is
            // available.
            if (getTechResearching() != TechType.NONE)
            {
                return false;
            }
            for (TechType eTech = 0; eTech < infos().techsNum(); eTech++)
            {
                if (isTechAvailable(eTech))
                {
                    return true;
                }
            }
            return false;
        }
        public virtual TechType getPopupTechDiscovered()
        {
            return mpCurrentData.mePopupTechDiscovered;
        }
        public virtual int getTechCostWhole(TechType eTech)
        {
            return infos().tech(eTech).miCost;
        }
        /// <summary>
        /// Research done on the tech; with bIncludeOverflow, plus what this turn adds.
        /// </summary>
        public virtual int getTechProgressExtra(TechType eTech, bool bIncludeOverflow)
        {
            int iProgress = mpCurrentData.maiTechProgress[(int)eTech];
            // Only the tech being researched gets this turn's science added, and a negative net
            // counts as zero.
            if (bIncludeOverflow && eTech == getTechResearching())
            {
                iProgress += Math.Max(0, calculateNetYieldAfterUnits(infos().Globals.SCIENCE_YIELD));
            }
            return iProgress;
        }
        protected virtual void doResearch()
        {
            TechType eTech = getTechResearching();
            if (eTech == TechType.NONE)
            {
                return;
            }
            updateLastData(DirtyType.maiTechProgress, mpCurrentData.maiTechProgress, ref mpLastUpdateData.maiTechProgress);
            mpCurrentData.maiTechProgress[(int)eTech] += Math.Max(0, calculateNetYieldAfterUnits(infos().Globals.SCIENCE_YIELD));
            // Progress is kept in tenths and compared against ten times the cost, so a cost of 50
            // needs 500. Progress above that stays stored on the finished tech.
            if (mpCurrentData.maiTechProgress[(int)eTech] >= getTechCostWhole(eTech) * 10)
            {
                updateLastData(DirtyType.mabTechAcquired, mpCurrentData.mabTechAcquired, ref mpLastUpdateData.mabTechAcquired);
                mpCurrentData.mabTechAcquired[(int)eTech] = true;
                updateLastData(DirtyType.mePopupTechDiscovered, mpCurrentData.mePopupTechDiscovered, ref mpLastUpdateData.mePopupTechDiscovered);
                mpCurrentData.mePopupTechDiscovered = eTech;
                // Research is cleared before the bonus, so the player must choose again, and
                // shouldChooseResearch turns true if any tech is left.
                setTechResearching(TechType.NONE);
                doBonus(infos().tech(eTech).meBonusDiscover);
            }
        }
    }
}
