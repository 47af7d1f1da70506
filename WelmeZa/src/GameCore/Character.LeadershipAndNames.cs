/*
 * Handles a character's death, leadership and royal status, player membership and naming. makeDead
 * first records the council, general, governor and agent roles, then posts "replace this role"
 * decisions and a turn summary to the owning player. After that it strips death-removed traits and
 * detaches the character through leavePlayer, the same step setPlayer uses before moving a
 * character between players. Each stored setter follows one pattern: it returns early when the
 * value is unchanged, and it passes the old value to updateLastData before it overwrites
 * mpCurrentData. Name text is built in layers: custom name or name type, then the roman suffix,
 * surname, crest, and cognomen or nickname; assignNickname fills in a nickname, checked by
 * isNicknameValid.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
    public partial class Character : GameCoreObject
    { 
        /// <summary>
        /// Does nothing for a character who is already dead. bDoTrigger controls only the death
        /// event trigger. bSilent suppresses only the player-facing decisions, turn summaries and
        /// log entry; trait removal, detaching and opinion updates still run.
        /// </summary>
        public virtual void makeDead(bool bDoTrigger = true, bool bSilent = false)
        {
            if (!isDead())
            {
                // The four roles are captured first because leavePlayer, called further down, runs
                // clearJobs. Reading them after that point would lose the information the death
                // notices need.
                CouncilType eOldCouncil = getCouncil();
                Unit pOldUnit = unitGeneral();
                City pOldGovernor = cityGovernor();
                City pOldAgent = cityAgent();

                // Goals are refreshed while the character is still the leader, before leavePlayer
                // hands leadership to the next character.
                if (isLeader())
                {
                    player().updateGoals(true);
                }

                if (hasPlayer() && !bSilent)
                {
                    // bItems keeps the turn summary to one line per death. The first role found,
                    // in the order council, general, governor, agent, writes its own summary. For
                    // example, a character who sat on a council and also governed a city yields
                    // only the council summary, although both roles can still push decisions.
                    bool bItems = false;

                    if (eOldCouncil != CouncilType.NONE)
                    {
                        // A replacement decision is pushed only for human players and only when
                        // the council seat can be filled right now. The tile ID -1 here means the
                        // decision is not tied to a map tile, unlike the unit and city decisions
                        // below.
                        if (player().canMakeCouncil(eOldCouncil) && isHuman())
                        {
                            ChooseItemDecision pDecision = new ChooseItemDecision(
                            TextManager.TEXT(
                            "TEXT_GAME_DECISION_DEAD_COUNCIL_TITLE",
                            HelpText.buildCouncilLinkVariable(eOldCouncil, this),
                            null,
                            null,
                            null),
                          TextManager.TEXT(
                             "TEXT_GAME_DECISION_DEAD_COUNCIL",
                              HelpText.buildCharacterLinkVariable(this, player(), true, player(), showRelation: false, showReligion: true, showStatus: true),
                              HelpText.buildCouncilLinkVariable(eOldCouncil, this),
                              null,
                             null),
                             -1, TextManager.TEXT(
                                 "TEXT_GAME_DECISION_DEAD_COUNCIL_PROMPT",
                                 HelpText.buildCouncilLinkVariable(eOldCouncil, this),
                                 null,
                                 null,
                                 null),
                             ItemType.COUNCIL_CHARACTER, (int)eOldCouncil, 0);

                            player().pushDecisionDataNext(pDecision);
                        }

                        // This summary is independent of the decision above, so an AI player, or a
                        // seat that cannot be refilled, still gets the notice.
                        if (!bItems)
                        {
                            player().addTurnSummary(TextManager.TEXT(
                                "TEXT_GAME_DECISION_DEAD_COUNCIL",
                                HelpText.buildCharacterLinkVariable(this, player(), true, player(), showRelation: false, showReligion: true, showStatus: true),
                                HelpText.buildCouncilLinkVariable(eOldCouncil, this),
                                null,
                                null));
                            bItems = true;
                        }
                    }

                    if (pOldUnit != null)
                    {

                        // This test reads the owning player's human flag directly, while the other
                        // three role branches use the character's isHuman. Both resolve to the
                        // same player here, because hasPlayer was checked above.
                        if (pOldUnit.canMakeGeneral(null, true) && player().isHuman())
                        {
                            ChooseItemDecision pDecision = new ChooseItemDecision(TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GENERAL_TITLE"),
                                                              TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GENERAL", HelpText.buildCharacterLinkVariable(this, player(), true, player(), showRelation: false, showReligion: true, showStatus: true),
                                                                  HelpText.buildUnitLinkVariable(pOldUnit, player())),
                                                              pOldUnit.getTileID(), TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GENERAL_PROMPT"), ItemType.MAKE_GENERAL, pOldUnit.getID(), 0);

                            player().pushDecisionDataNext(pDecision);
                        }

                        if (!bItems)
                        {
                            player().addTurnSummary(TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GENERAL",
                                HelpText.buildCharacterLinkVariable(this, player(), true, player(), showRelation: false, showReligion: true, showStatus: true), HelpText.buildUnitLinkVariable(pOldUnit, player()), null, null));
                            bItems = true;
                        }
                    }

                    if (pOldGovernor != null)
                    {

                        if (pOldGovernor.canMakeGovernor(null, true, true) && isHuman())
                        {
                            ChooseItemDecision pDecision = new ChooseItemDecision(TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GOVERNOR_TITLE"),
                                                TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GOVERNOR", HelpText.buildCharacterLinkVariable(this, player(), true, player(), showRelation: false, showReligion: true, showStatus: true),
                                                    HelpText.buildCityLinkVariable(pOldGovernor, player())), pOldGovernor.getTileID(),
                                                TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GOVERNOR_PROMPT"),
                                                ItemType.CHOOSE_GOVERNOR, pOldGovernor.getID(), 0);

                            player().pushDecisionDataNext(pDecision);
                        }


                        if (!bItems)
                        {
                            player().addTurnSummary(TextManager.TEXT("TEXT_GAME_DECISION_DEAD_GOVERNOR", HelpText.buildCharacterLinkVariable(this, player(), true, player(),
                                showRelation: false, showReligion: true, showStatus: true), HelpText.buildCityLinkVariable(pOldGovernor, player())));
                            bItems = true;
                        }
                    }

                    if (pOldAgent != null)
                    {

                        if (pOldAgent.canMakeAgentCharacter(null, null, true) && isHuman())
                        {
                            ChooseItemDecision pDecision = new ChooseItemDecision(TextManager.TEXT("TEXT_GAME_DECISION_DEAD_AGENT_TITLE"),
                                                  TextManager.TEXT("TEXT_GAME_DECISION_DEAD_AGENT", HelpText.buildCharacterLinkVariable(this, player(), true, player(), showRelation: false, showReligion: true, showStatus: true),
                                                      HelpText.buildCityLinkVariable(pOldAgent, player(), true, true)), pOldAgent.getTileID(), TextManager.TEXT("TEXT_GAME_DECISION_DEAD_AGENT_PROMPT"),
                                                  ItemType.CHOOSE_AGENT, pOldAgent.getID(), 0);

                            player().pushDecisionDataNext(pDecision);
                        }

                        if (!bItems)
                        {
                            player().addTurnSummary(TextManager.TEXT("TEXT_GAME_DECISION_DEAD_AGENT", HelpText.buildCharacterLinkVariable(this, player(), true, player(),
                                showRelation: false, showReligion: true, showStatus: true), HelpText.buildCityLinkVariable(pOldAgent, player(), true, true)));
                            bItems = true;
                        }
                    }

                    // The generic "has died" summary is the fallback used only when none of the
                    // four roles produced one.
                    if (!bItems)
                    {
                        player().addTurnSummary(
                            TextManager.TEXT("TEXT_CHARACTER_HAS_DIED",
                            HelpText.buildCharacterLinkVariable(this, player(), true, player(), true)));
                        bItems = true;
                    }


                    // Unlike the turn summary, the log entry is written on every non-silent death
                    // of a character with a player. It is keyed by this character's ID.
                    player().pushLogData(TextManager.TEXT("TEXT_CHARACTER_HAS_DIED",
                            HelpText.buildCharacterLinkVariable(this, player(), true, player(), true)),
                                GameLogType.CHARACTER_DEATH, getID());

                }

                // getTraits fills a pooled scoped list and the loop walks that list while
                // removeTrait changes the character. The using block returns the list to the cache
                // afterwards.
                using (var pTraitTypeList = CollectionCache.GetListScoped<TraitType>())
                {
                    getTraits(pTraitTypeList.Value);

                    foreach (TraitType eTrait in pTraitTypeList.Value)
                    {
                        if (infos().trait(eTrait).mbRemoveDeath)
                        {
                            removeTrait(eTrait);
                        }
                    }
                }

                // The council seat is recorded as the seat of death before the death turn is set
                // and leavePlayer clears jobs.
                if (isCouncil())
                {
                    setDeadCouncil(getCouncil());
                }

                setDeathTurn(game().getTurn());
                // leavePlayer does not change the player field, so the hasPlayer checks below
                // still refer to the player the character belonged to in life.
                leavePlayer();

                if (hasPlayer())
                {
                    // Succession is recomputed only if the dead character was in the line of
                    // succession.
                    if (isSuccessor())
                    {
                        player().updateSuccession();
                    }
                }

                // If the dead character headed a religion, the game picks a new head for that
                // religion.
                ReligionType eOldHead = getHeadReligion();
                if (eOldHead != ReligionType.NONE)
                {
                    game().updateReligionHead(eOldHead);
                }

                if (hasPlayer())
                {
                    // Opinions are refreshed after the death turn and detaching are in place, so
                    // the recalculation sees the character as dead and without jobs.
                    updateOpinionAll();
                    player().updateCharacterOpinionAll();
                    player().updateReligionOpinionAll();
                    player().updateFamilyOpinionAll();

                    if (bDoTrigger)
                    {
                        // The death event fires last among the player updates, after all opinions
                        // are current, and only when bDoTrigger is set.
                        player().doEventTrigger(infos().Globals.DEATH_EVENTTRIGGER, this);
                    }
                }

                // Missions are checked game-wide at the end, because the dead character may have
                // taken part in any of them.
                game().verifyMissions();
            }
        }

        public virtual int getLeaderTurn()
        {
            return mpCurrentData.miLeaderTurn;
        }

        /// <summary>
        /// A leader turn of -1 means the character never ruled; any other value is the turn they
        /// became leader.
        /// </summary>
        public virtual bool wasLeader()
        {
            return getLeaderTurn() != -1;
        }

        /// <summary>
        /// All four conditions must pass. The character must belong to ePlayer, be alive, never
        /// have been leader, and not carry the no-heir trait. A former leader therefore can never
        /// become eligible again.
        /// </summary>
        public virtual bool isLeaderEligible(PlayerType ePlayer)
        {
            if (ePlayer != getPlayer())
            {
                return false;
            }

            if (!isAlive())
            {
                return false;
            }

            if (wasLeader())
            {
                return false;
            }

            if (hasTraitNoHeir())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Spouse IDs that do not resolve to a character trigger the assert but are skipped, so the
        /// loop goes on to the remaining spouses.
        /// </summary>
        public virtual bool wasLeaderSpouse()
        {
            foreach (int iSpouse in getSpouses())
            {
                Character pSpouse = game().character(iSpouse);
                IxretecAssert.Assert(pSpouse != null);
                if (pSpouse != null && pSpouse.wasLeader())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like every setter here, this one records the previous value through updateLastData
        /// before it overwrites the current data, and it skips both steps when the value is
        /// unchanged.
        /// </summary>
        public virtual void setLeaderTurn(int iNewValue)
        {
            if (getLeaderTurn() != iNewValue)
            {
                updateLastData(DirtyType.miLeaderTurn, mpCurrentData.miLeaderTurn, ref mpLastUpdateData.miLeaderTurn);
                mpCurrentData.miLeaderTurn = iNewValue;
            }
        }
        public virtual int getAbdicateTurn()
        {
            return mpCurrentData.miAbdicateTurn;
        }

        /// <summary>
        /// An abdicate turn of -1 means no abdication is active.
        /// </summary>
        public virtual bool isAbdicated()
        {
            return getAbdicateTurn() != -1;
        }

        protected virtual void setAbdicateTurn(int iNewValue)
        {
            if (getAbdicateTurn() != iNewValue)
            {
                updateLastData(DirtyType.miAbdicateTurn, mpCurrentData.miAbdicateTurn, ref mpLastUpdateData.miAbdicateTurn);
                mpCurrentData.miAbdicateTurn = iNewValue;
            }
        }

        /// <summary>
        /// abdicateStart and abdicateEnd are meant to run as a pair. The turn value and the
        /// ABDICATED trait are set together and cleared together, which keeps isAbdicated and the
        /// trait in agreement.
        /// </summary>
        public virtual void abdicateStart()
        {
            setAbdicateTurn(game().getTurn());

            addTrait(infos().Globals.ABDICATED_TRAIT);
        }

        public virtual void abdicateEnd()
        {
            setAbdicateTurn(-1);

            removeTrait(infos().Globals.ABDICATED_TRAIT);
        }

        public virtual int getSafeTurn()
        {
            return mpCurrentData.miSafeTurn;
        }

        /// <summary>
        /// The check is inclusive. With a safe turn of 10, the character is safe on turn 10 and
        /// stops being safe on turn 11.
        /// </summary>
        public virtual bool isSafe()
        {
            return (getSafeTurn() >= game().getTurn());
        }

        public virtual void setSafeTurn(int iNewValue)
        {
            if (getSafeTurn() != iNewValue)
            {
                updateLastData(DirtyType.miSafeTurn, mpCurrentData.miSafeTurn, ref mpLastUpdateData.miSafeTurn);
                mpCurrentData.miSafeTurn = iNewValue;
            }
        }

        /// <summary>
        /// -1 ends protection for any current turn of 0 or more, because -1 &gt;= turn is then
        /// false.
        /// </summary>
        public virtual void clearSafeTurn()
        {
            setSafeTurn(-1);
        }

        public virtual bool isRoyal()
        {
            return mpCurrentData.mbRoyal;
        }

        /// <summary>
        /// Unlike wasLeaderSpouse, this loop does not guard against a spouse ID that fails to
        /// resolve.
        /// </summary>
        public virtual bool isRoyalSpouse()
        {
            foreach (int iSpouse in getSpouses())
            {
                Character pSpouse = game().character(iSpouse);
                if (pSpouse.isRoyal())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void setRoyal(bool bNewValue)
        {
            if (isRoyal() != bNewValue)
            {
                updateLastData(DirtyType.mbRoyal, mpCurrentData.mbRoyal, ref mpLastUpdateData.mbRoyal);
                mpCurrentData.mbRoyal = bNewValue;
            }
        }

        /// <summary>
        /// Royalty is judged against the given player, or against the character's own player when
        /// none is passed; with no player at all the result is false. The character qualifies as
        /// the founder, a descendant of the founder, any recorded leader, or a descendant of any
        /// recorded leader.
        /// </summary>
        public virtual bool royalTest(Player pPlayer = null)
        { 
            if (pPlayer == null)
            {
                pPlayer = player();
            }

            if (pPlayer != null)
            {
                Character pFounder = pPlayer.founder();

                if (pFounder == this)
                {
                    return true;
                }

                // The founder is null-checked before isDescendantOf, but the leaders in the loop
                // below are passed to it without that check.
                if (pFounder != null)
                {
                    if (isDescendantOf(pFounder))
                    {
                        return true;
                    }
                }

                for (int i = 0; i < pPlayer.getNumLeaders(); i++)
                {
                    Character kLeader = pPlayer.leaderAtIndex(i);

                    if (kLeader == this)
                    {
                        return true;
                    }

                    if (isDescendantOf(kLeader))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each spouse is tested against pPlayer rather than against the spouse's own player, so
        /// this can ask whether a spouse is royal for a different house.
        /// </summary>
        public virtual bool royalTestSpouse(Player pPlayer)
        {
            foreach (int iSpouse in getSpouses())
            {
                Character pSpouse = game().character(iSpouse);
                if (pSpouse.royalTest(pPlayer))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The stored royal flag is recalculated against the character's current player; setPlayer
        /// calls this after every change of owner.
        /// </summary>
        public virtual void updateRoyal()
        {
            setRoyal(
                royalTest(null));
        }

        public virtual bool isTemporary()
        {
            return mpCurrentData.mbTemporary;
        }

        /// <summary>
        /// Stores the flag with no side effects. setTemporary wraps this and also refreshes the
        /// player's religion and family opinions.
        /// </summary>
        public virtual void loadTemporary(bool bNewValue)
        {
            if (isTemporary() != bNewValue)
            {
                updateLastData(DirtyType.mbTemporary, mpCurrentData.mbTemporary, ref mpLastUpdateData.mbTemporary);
                mpCurrentData.mbTemporary = bNewValue;
            }
        }

        public virtual void setTemporary(bool bNewValue)
        {
            if (isTemporary() != bNewValue)
            {
                loadTemporary(bNewValue);

                if (hasPlayer())
                {
                    player().updateReligionOpinionAll();
                    player().updateFamilyOpinionAll();
                }
            }
        }

        public virtual bool isInfertile()
        {
            return mpCurrentData.mbInfertile;
        }

        /// <summary>
        /// One-way: nothing here clears the infertile flag once it is set.
        /// </summary>
        public virtual void makeInfertile()
        {
            if (!isInfertile())
            {
                updateLastData(DirtyType.mbInfertile, mpCurrentData.mbInfertile, ref mpLastUpdateData.mbInfertile);
                mpCurrentData.mbInfertile = true;
            }
        }

        public virtual bool isRetired()
        {
            return mpCurrentData.mbRetired;
        }

        public virtual void setRetired(bool bNewValue)
        {
            if (isRetired() != bNewValue)
            {
                updateLastData(DirtyType.mbRetired, mpCurrentData.mbRetired, ref mpLastUpdateData.mbRetired);
                mpCurrentData.mbRetired = bNewValue;
            }
        }

        public virtual PlayerType getPlayer()
        {
            return mpCurrentData.mePlayer;
        }

        /// <summary>
        /// The player enum is narrowed to sbyte before being widened to int.
        /// </summary>
        public virtual int getPlayerInt()
        {
            return (sbyte)getPlayer();
        }

        public virtual bool hasPlayer()
        {
            return (getPlayer() != PlayerType.NONE);
        }

        /// <summary>
        /// Returns null for a character without a player; the getters below (team, human, opinion)
        /// fall back to NONE or false in that case.
        /// </summary>
        public virtual Player player()
        {
            if (hasPlayer())
            {
                return game().player(getPlayer());
            }

            return null;
        }

        public virtual TeamType getTeam()
        {
            if (hasPlayer())
            {
                return player().getTeam();
            }

            return TeamType.NONE;
        }

        public virtual bool isHuman()
        {
            if (hasPlayer())
            {
                return player().isHuman();
            }

            return false;
        }

        public OpinionCharacterType getPlayerOpinionCharacter()
        {
            if (hasPlayer())
            {
                return player().getCharacterOpinion(this);
            }

            return OpinionCharacterType.NONE;
        }

        /// <summary>
        /// The order matters. Successor status and the old player are captured before anything
        /// changes, leavePlayer runs while the character still belongs to the old player so that
        /// its jobs, heir choice and leadership are released there, and only then is the character
        /// moved to the new roster.
        /// </summary>
        public virtual void setPlayer(PlayerType eNewValue)
        {
            if (getPlayer() != eNewValue)
            {
                Player pOldPlayer = player();

                bool bSuccessor = isSuccessor();

                leavePlayer();
                if (hasPlayer())
                {
                    player().removeCharacter(getID());
                }

                // The dirty record is written between removal from the old roster and addition to
                // the new one, so it captures the old player value.
                updateLastData(DirtyType.mePlayer, mpCurrentData.mePlayer, ref mpLastUpdateData.mePlayer);
                mpCurrentData.mePlayer = eNewValue;

                if (hasPlayer())
                {
                    player().addCharacter(getID());
                }

                // Royalty is recalculated against the new owner's founder and leaders before
                // succession is updated, since succession may depend on it.
                updateRoyal();

                // The old player's succession is rebuilt only if the character was in it. The new
                // player's succession is always rebuilt, because the arriving character may join
                // it.
                if (pOldPlayer != null)
                {
                    if (bSuccessor)
                    {
                        pOldPlayer.updateSuccession();
                    }
                }

                if (hasPlayer())
                {
                    player().updateSuccession();
                }

                updateOpinionAll();

                if (pOldPlayer != null)
                {
                    pOldPlayer.updateReligionOpinionAll();
                    pOldPlayer.updateFamilyOpinionAll();
                }

                if (hasPlayer())
                {
                    player().updateReligionOpinionAll();
                    player().updateFamilyOpinionAll();
                }
            }
        }

        /// <summary>
        /// Releases everything the character holds in their current player or tribe, without
        /// changing the player field; setPlayer and makeDead both rely on the caller to change or
        /// keep ownership.
        /// </summary>
        public virtual void leavePlayer()
        {
            if (hasPlayer())
            {
                // Jobs are cleared first, so a general, governor or council role does not stay
                // assigned to a character who is leaving.
                clearJobs();

                if (isFamilyHead())
                {
                    player().updateFamilyHead(getFamily());
                }

                if (player().getChosenHeirID() == getID())
                {
                    player().clearChosenHeir();
                }

                // A departing leader triggers selection of the next leader before the character is
                // removed from the player's roster.
                if (isLeader())
                {
                    player().chooseNextLeader();
                }
            }
            else if (isTribe())
            {
                // For tribe characters, the tribe leader is cleared first and then chosen again,
                // so the departing character is not simply kept.
                if (isTribeLeader())
                {
                    game().tribe(getTribe()).clearLeader();
                    game().tribe(getTribe()).updateLeader();
                }
            }
        }

        public virtual void updateFamilyOpinion()
        {
            if (hasPlayer() && hasFamily())
            {
                player().updateFamilyOpinion(getFamily());
            }
        }

        public virtual CharacterType getCharacter()
        {
            return meCharacter;
        }

        public virtual bool hasCharacter()
        {
            return (getCharacter() != CharacterType.NONE);
        }

        public virtual InfoCharacter character()
        {
            if (hasCharacter())
            {
                return infos().character(getCharacter());
            }

            return null;
        }

        public virtual NameType getNameType()
        {
            return mpCurrentData.meName;
        }

        public virtual void setNameType(NameType eNewValue)
        {
            if (getNameType() != eNewValue)
            {
                updateLastData(DirtyType.meName, mpCurrentData.meName, ref mpLastUpdateData.meName);
                mpCurrentData.meName = eNewValue;
            }
        }

        /// <summary>
        /// A custom name takes precedence over the name type. A character with neither hits the
        /// assert and gets the placeholder "??" instead of an exception.
        /// </summary>
        public virtual string getFirstName()
        {
            if (hasCustomName())
            {
                return getCustomName();
            }
            else if (getNameType() != NameType.NONE)
            {
                return HelpText.TEXT(
                    infos().name(getNameType()).mName);
            }
            else
            {
                IxretecAssert.Assert(false, "Nameless character");
                return "??";
            }
        }

        public virtual bool hasCustomName()
        {
            return !string.IsNullOrEmpty(getCustomName());
        }

        public virtual string getCustomName()
        {
            return mpCurrentData.mzCustomName;
        }

        /// <summary>
        /// Appends through the text manager using the gendered first-name variable, rather than the
        /// plain string overload.
        /// </summary>
        public virtual StringBuilder getFirstName(StringBuilder output)
        {
            return mpGame.textManager().TEXT(output, getFirstNameVariable());
        }

        public virtual TextVariable getFirstNameVariable()
        {
            return getFirstName().TEXTVAR(isFemale() ? TextGenderType.FEMALE : TextGenderType.MALE);
        }

        /// <summary>
        /// The possessive is formed by appending "'s" to the plain first name before it is turned
        /// into a gendered variable.
        /// </summary>
        public virtual TextVariable getFirstNamePossessiveVariable()
        {
            return (getFirstName() + "'s").TEXTVAR(isFemale() ? TextGenderType.FEMALE : TextGenderType.MALE);
        }

        /// <summary>
        /// Uses the family's female surname form for female characters and the default form
        /// otherwise. It assumes the character has a family.
        /// </summary>
        public virtual TextVariable getLastNameVariable()
        {
            return isFemale() ? infos().family(getFamily()).meNameFemale.TEXTVAR(mpGame.textManager()) :
                infos().family(getFamily()).meName.TEXTVAR(mpGame.textManager());
        }

        public virtual void setCustomName(string zNewValue)
        {
            if (getCustomName() != zNewValue)
            {
                updateLastData(DirtyType.mzCustomName, mpCurrentData.mzCustomName, ref mpLastUpdateData.mzCustomName);
                mpCurrentData.mzCustomName = zNewValue;
            }
        }

        public virtual int getSuffix()
        {
            return mpCurrentData.miSuffix;
        }

        public virtual void setSuffix(int iNewValue)
        {
            if (getSuffix() != iNewValue)
            {
                updateLastData(DirtyType.miSuffix, mpCurrentData.miSuffix, ref mpLastUpdateData.miSuffix);
                mpCurrentData.miSuffix = iNewValue;
            }
        }

        /// <summary>
        /// Returns null when there is no nation, when the nation hides surnames, or when there is
        /// no family. Because of this, two characters whose surnames are hidden compare as having
        /// equal last names in assignNickname.
        /// </summary>
        protected virtual string getLastName()
        {
            if (getNation() == NationType.NONE)
            {
                return null;
            }

            if (!nation().mbShowSurname)
            {
                return null;
            }

            if (getFamily() == FamilyType.NONE)
            {
                return null;
            }

            return mpGame.textManager().TEXT(family().meName);
        }

        public virtual string getNickname()
        {
            return mpCurrentData.mzNickname;
        }

        public virtual bool hasNickname()
        {
            return !string.IsNullOrEmpty(getNickname());
        }

        public virtual void setNickname(string zNewValue)
        {
            if (getNickname() != zNewValue)
            {
                updateLastData(DirtyType.mzNickname, mpCurrentData.mzNickname, ref mpLastUpdateData.mzNickname);
                mpCurrentData.mzNickname = zNewValue;
            }
        }

        /// <summary>
        /// If zNickname matches a text type key, the localized text is stored; otherwise the string
        /// is stored as given.
        /// </summary>
        public virtual void loadNickname(string zNickname)
        {
            TextType eType = infos().getType<TextType>(zNickname, false);

            if (eType != TextType.NONE)
            {
                zNickname = mpGame.textManager().TEXT(eType);
            }

            setNickname(zNickname);
        }

        public virtual TitleType getTitle()
        {
            return mpCurrentData.meTitle;
        }

        public virtual bool hasTitle()
        {
            return getTitle() != TitleType.NONE;
        }

        public virtual void setTitle(TitleType eNewValue)
        {
            if (getTitle() != eNewValue)
            {
                updateLastData(DirtyType.meTitle, mpCurrentData.meTitle, ref mpLastUpdateData.meTitle);
                mpCurrentData.meTitle = eNewValue;
            }
        }

        /// <summary>
        /// Exits early if a nickname already exists or if the character info forbids nicknames.
        /// Candidates come from courtier or tribe names first; only when there are none does it try
        /// traits, the elder or younger cognomen, and city titles. One candidate is then chosen at
        /// random.
        /// </summary>
        public virtual void assignNickname()
        {
            if (hasNickname()) return;
            if (hasCharacter() && character().mbNoNickname) return;

            // The generator is seeded from the character's unique seed, so the same candidate list
            // always yields the same pick for this character.
            RandomStruct rnd = new RandomStruct(uniqueSeed());

            using (var pListScoped = CollectionCache.GetListScoped<string>())
            {
                var lzNames = pListScoped.Value;

                // Look for nicknames that could refer to multiple characters

                int minAge = Int32.MaxValue, maxAge = Int32.MinValue;
                // Namesakes are living characters other than this one with the same first and last
                // name. If there are none, minAge stays Int32.MaxValue and maxAge stays
                // Int32.MinValue.
                foreach (Character pCharacter in game().getCharacters())
                {
                    if (pCharacter != this && pCharacter.getFirstName() == getFirstName() && pCharacter.getLastName() == getLastName() && pCharacter.isAlive())
                    {
                        minAge = Math.Min(minAge, pCharacter.getAge());
                        maxAge = Math.Max(maxAge, pCharacter.getAge());
                    }
                }

                // Courtier gets one nickname (if no other alternatives)
                if (isCourtier())
                {
                    // Courtier and tribe candidates are added directly, without the
                    // isNicknameValid check used for the other sources. The female form is used
                    // only when one exists.
                    foreach (PairStruct<GenderType, TextType> ePair in infos().courtier(getCourtier()).mlpNicknames)
                    {
                        TextType eName = HelpText.getGenderedCourtierName(infos().courtier(getCourtier()), infos().Globals.MALE_GENDER);
                        if (isFemale())
                        {
                            TextType eFemale = HelpText.getGenderedCourtierName(infos().courtier(getCourtier()), infos().Globals.FEMALE_GENDER);
                            if (eFemale != TextType.NONE)
                            {
                                eName = eFemale;
                            }
                        }

                        lzNames.Add(TextManager.TEXT(eName));
                    }
                }
                // Tribe gets one nickname (if no other alternatives)
                else if (isTribe())
                {
                    foreach (PairStruct<GenderType, TextType> ePair in infos().tribe(getTribe()).mlpNicknames)
                    {
                        TextType eName = HelpText.getGenderedTribeName(infos().tribe(getTribe()), infos().Globals.MALE_GENDER);
                        if (isFemale())
                        {
                            TextType eFemale = HelpText.getGenderedTribeName(infos().tribe(getTribe()), infos().Globals.FEMALE_GENDER);
                            if (eFemale != TextType.NONE)
                            {
                                eName = eFemale;
                            }
                        }

                        lzNames.Add(TextManager.TEXT(eName));
                    }
                }

                // Still nothing, see what's available

                if (lzNames.Count == 0)
                {
                    // Traits
                    foreach (TraitType eTrait in getTraits())
                    {
                        // A trait's nickname is used only if it defines one. For female
                        // characters, the gendered form replaces it when available.
                        TextType eName = infos().trait(eTrait).meNickname;
                        if (eName != TextType.NONE)
                        {
                            if (isFemale())
                            {
                                TextType eFemale = HelpText.getGenderedTraitName(infos().trait(eTrait), getGender());
                                if (eFemale != TextType.NONE)
                                {
                                    eName = eFemale;
                                }
                            }

                            addNicknameIfValid(TextManager.TEXT(eName), lzNames);
                        }
                    }

                    // Elder and younger cognomens, and city titles, are offered only to adults.
                    if (isAdult())
                    {
                        // Elder/Younger

                        if (getAge() + infos().Globals.ELDER_COGNOMEN_AGE_DIFFERENCE <= minAge)
                        {
                            // Younger wins when both tests could hold. For example, with a
                            // difference setting of 10, age 20 and the youngest namesake 35, 30 <=
                            // 35 gives "the Younger". With no namesakes minAge is Int32.MaxValue,
                            // so this first test holds.
                            string zID = isMale() ? "TEXT_CHARACTER_THE_YOUNGER" : "TEXT_CHARACTER_THE_YOUNGER_F";
                            addNicknameIfValid(TextManager.TEXT(zID,
                                HelpText.buildCharacterLinkVariable(this, player())), lzNames);
                        }
                        else if (getAge() - infos().Globals.ELDER_COGNOMEN_AGE_DIFFERENCE >= maxAge)
                        {
                            string zID = isMale() ? "TEXT_CHARACTER_THE_ELDER" : "TEXT_CHARACTER_THE_ELDER_F";
                            addNicknameIfValid(TextManager.TEXT(zID,
                                HelpText.buildCharacterLinkVariable(this, player())), lzNames);
                        }

                        // City lord/lady

                        if (getFamily() != FamilyType.NONE)
                        {
                            // Every city owned by the character's family gives an "of <city>"
                            // candidate. This allows several candidates when the family holds
                            // several cities.
                            foreach (City pCity in game().getCities())
                            {
                                if (pCity.getFamily() == getFamily())
                                {
                                    string zName = TextManager.TEXT("TEXT_OF_CITY", pCity.getName().TEXTVAR());

                                    if (isNicknameValid(zName))
                                    {
                                        lzNames.Add(zName);
                                    }
                                }
                            }
                        }
                    }
                }

                // Choose one
                if (lzNames.Count > 0)
                {
                    // rnd.Next(Count) picks an index from 0 to Count-1, so each candidate,
                    // duplicates included, is equally likely.
                    setNickname(lzNames[rnd.Next(lzNames.Count)]);
                }
            }
        }

        protected virtual void addNicknameIfValid(string zNickname, List<string> lzNames)
        {
            if (isNicknameValid(zNickname))
            {
                lzNames.Add(zNickname);
            }
        }

        /// <summary>
        /// A nickname is rejected if it is empty, if this character is dead or already has a
        /// cognomen, or if any living character with the same first name already uses it as a
        /// nickname or as cognomen text.
        /// </summary>
        public virtual bool isNicknameValid(string zNickname)
        {
            if (string.IsNullOrEmpty(zNickname))
            {
                return false;
            }

            if (isDead())
            {
                return false;
            }

            if (hasCognomen())
            {
                return false;
            }

            // The scan includes this character too, but assignNickname only gets here when this
            // character has no nickname, so there is no self-match in that path.
            foreach (Character pOtherChar in game().getCharacters())
            {
                if (pOtherChar.isAlive() && pOtherChar.getFirstName() == getFirstName())
                {
                    if ((pOtherChar.getNickname() == zNickname) ||
                        (pOtherChar.hasCognomen() && TextManager.TEXT(pOtherChar.cognomen().mName) == zNickname))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Layers are wrapped one by one around the first name: suffix, then surname, then crest,
        /// then cognomen or nickname, then the extra details. bLinks selects clickable link
        /// variables over plain ones.
        /// </summary>
        public virtual TextVariable getNameVariable(Player pActivePlayer, bool bCrest, bool bCognomen, Player pPlayerRelation = null, bool bPosition = false, bool bAge = false, bool bLinks = true)
        {
            using (new UnityProfileScope("Character.getNameVariable"))
            {
                TextVariable pName = getFirstNameVariable();

                // Suffix 1 shows no numeral; 2 and above are appended as Roman numerals, so 3
                // gives "III".
                if (getSuffix() > 1)
                {
                    pName = "TEXT_CHARACTER_NAME_WITH_SUFFIX".TEXTVAR(TextManager, pName,
                        RomanNumerals.ToRomanNumeral(getSuffix()).TEXTVAR());
                }

                // The crest depends only on the family, not on whether the nation shows surnames,
                // so a character can show a crest without a surname.
                if (hasFamily())
                {
                    if (getNation() != NationType.NONE && infos().nation(getNation()).mbShowSurname)
                    {
                        pName = "TEXT_CHARACTER_FIRST_AND_LAST_NAME".TEXTVAR(TextManager, pName, getLastNameVariable());
                    }

                    if (bCrest)
                    {
                        pName = "TEXT_HELPTEXT_CONCAT_SPACE_TWO".TEXTVAR(TextManager, pName,
                            bLinks ? HelpText.buildFamilyCrestLinkVariable(getFamily(), game()) : HelpText.buildFamilyCrestVariable(getFamily(), game(), 1f));
                    }
                }

                // A cognomen takes precedence over a nickname; when it is present the nickname is
                // not shown.
                if (bCognomen)
                {
                    if (hasCognomen())
                    {
                        pName = "TEXT_CHARACTER_HAS_COGNOMEN".TEXTVAR(TextManager, pName,
                            bLinks ? HelpText.buildCognomenLinkVariable(getCognomen(), this, true, GenderType.NONE) : HelpText.TEXTVAR_TYPE(HelpText.getCognomenName(getCognomen(), this, GenderType.NONE)));
                    }
                    else if (hasNickname())
                    {
                        pName = "TEXT_CHARACTER_HAS_COGNOMEN".TEXTVAR(TextManager, pName,
                            getNickname().TEXTVAR());
                    }
                }

                // The extras take the active player, the relation player, and the position and age
                // flags, and are joined after the name.
                return HelpText.concatenate(pName, getFullNameExtraVariable(pActivePlayer, pPlayerRelation, bPosition, bAge, true));
            }
        }

        /// <summary>
        /// A convenience wrapper that formats into a pooled StringBuilder through the builder
        /// overload and returns a new string. The profiler label marks it as the slow path.
        /// </summary>
        public virtual string getFullName(Player pActivePlayer, bool bCognomen = true, Player pPlayerRelation = null,
            bool bJob = false, bool bAge = false, bool bSkipNation = false, bool bIncludeSkull = true, bool bFamilyCrest = true, bool bArchetypeCrest = false, bool bLinks = true)
        {
            using (new UnityProfileScope("Character.getFullName (slow)"))
            using (var pToStringScoped = CollectionCache.GetStringBuilderScoped())
            {
                return getFullName(pToStringScoped.Value, pActivePlayer, bCognomen, pPlayerRelation, bJob, bAge, bSkipNation, bIncludeSkull, bFamilyCrest, bArchetypeCrest, bLinks).ProfiledToString();
            }
        }
    }
}
