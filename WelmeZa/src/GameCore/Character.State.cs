/*
 * Holds a character's stored state in mpCurrentData and answers queries about it: gender, age
 * group, nation, tribe, family, religion, cognomen, ratings, stats, traits, kin, event stories and
 * jobs. Most setters and load methods first compare against the current value. Only on a change do
 * they pass the dirty type, the current value and the matching mpLastUpdateData field to
 * updateLastData, and then they write. The load methods change only the stored value. addTrait and
 * removeTrait also take the character's governor effects off and put them back, then refresh
 * opinions. Derived answers such as age group, archetype, council seat and modifier totals are
 * recomputed from the info tables on each call.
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
        /// A seed of its own for each character, fixed for the game.
        /// </summary>
        protected virtual ulong uniqueSeed()
        {
            // The game's first seed plus the ID gives each ID its own value, and it stays the same
            // on every call. Example: a first seed of 1000 and ID 7 give 1007.
            return game().getFirstSeed() + (ulong)getID();
        }

        //
        // GENDER
        //
        public virtual GenderType getGender()
        {
            return mpCurrentData.meGender;
        }
        public virtual InfoGender gender()
        {
            return infos().gender(getGender());
        }
        public virtual bool isMale()
        {
            // NONE is tested first, so gender() is never looked up for a character without a
            // gender. Such a character is neither male nor female.
            return getGender() != GenderType.NONE && gender().mbMasculine;
        }
        public virtual bool isFemale()
        {
            return getGender() != GenderType.NONE && !gender().mbMasculine;
        }

        /// <summary>
        /// The oldest age group whose minimum age the character has reached.
        /// </summary>
        public virtual CharacterAgeGroupType getAgeGroup()
        {
            // Starts at NONE, so an age below every group's minimum returns NONE.
            CharacterAgeGroupType eBest = CharacterAgeGroupType.NONE;
            // Every group is scanned and the last index whose minimum is met wins. Example:
            // minimums 0, 14 and 50 with age 20 give index 1. The result is the oldest group only
            // when groups are listed in rising minimum age.
            for (CharacterAgeGroupType eLoop = 0; eLoop < infos().characterAgeGroupsNum(); eLoop++)
            {
                if (getAge() >= infos().characterAgeGroup(eLoop).miMinAge)
                {
                    eBest = eLoop;
                }
            }
            return eBest;
        }

        public virtual CharacterPortraitType getCharacterPortrait()
        {
            return mpCurrentData.mePortrait;
        }
        public virtual void setCharacterPortrait(CharacterPortraitType eNewValue)
        {
            if (getCharacterPortrait() != eNewValue)
            {
                // The current value and the last-update field go to updateLastData before the
                // overwrite. The same step appears in each setter below.
                updateLastData(DirtyType.mePortrait, mpCurrentData.mePortrait, ref mpLastUpdateData.mePortrait);
                mpCurrentData.mePortrait = eNewValue;
            }
        }

        //
        // NATION, TRIBE, FAMILY, RELIGION
        //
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
            // Returns null when the character has no nation, so callers must check before using
            // the result.
            return hasNation() ? infos().nation(getNation()) : null;
        }
        public virtual void setNation(NationType eNewValue)
        {
            if (getNation() != eNewValue)
            {
                updateLastData(DirtyType.meNation, mpCurrentData.meNation, ref mpLastUpdateData.meNation);
                mpCurrentData.meNation = eNewValue;
            }
        }

        public virtual TribeType getTribe()
        {
            return mpCurrentData.meTribe;
        }
        public virtual bool isTribe()
        {
            return getTribe() != TribeType.NONE;
        }
        public virtual bool isTribeLeader()
        {
            // If the game has no tribe object for the type, the ?. skips leader() and the
            // comparison is false.
            return isTribe() && game().tribe(getTribe())?.leader() == this;
        }
        public virtual void loadTribe(TribeType eNewValue)
        {
            if (getTribe() != eNewValue)
            {
                updateLastData(DirtyType.meTribe, mpCurrentData.meTribe, ref mpLastUpdateData.meTribe);
                mpCurrentData.meTribe = eNewValue;
            }
        }

        public virtual FamilyType getFamily()
        {
            return mpCurrentData.meFamily;
        }
        public virtual bool hasFamily()
        {
            return getFamily() != FamilyType.NONE;
        }
        public virtual InfoFamily family()
        {
            // Returns null for a character with no family, as nation() does.
            return hasFamily() ? infos().family(getFamily()) : null;
        }
        public virtual void loadFamily(FamilyType eNewValue)
        {
            if (getFamily() != eNewValue)
            {
                updateLastData(DirtyType.meFamily, mpCurrentData.meFamily, ref mpLastUpdateData.meFamily);
                mpCurrentData.meFamily = eNewValue;
            }
        }
        public virtual void setWasFamilyHead(FamilyType eNewValue)
        {
            if (mpCurrentData.meWasFamilyHead != eNewValue)
            {
                updateLastData(DirtyType.meWasFamilyHead, mpCurrentData.meWasFamilyHead, ref mpLastUpdateData.meWasFamilyHead);
                mpCurrentData.meWasFamilyHead = eNewValue;
            }
        }

        public virtual ReligionType getReligion()
        {
            return mpCurrentData.meReligion;
        }
        public virtual bool hasReligion()
        {
            return getReligion() != ReligionType.NONE;
        }
        public virtual void loadReligion(ReligionType eNewValue)
        {
            if (getReligion() != eNewValue)
            {
                updateLastData(DirtyType.meReligion, mpCurrentData.meReligion, ref mpLastUpdateData.meReligion);
                mpCurrentData.meReligion = eNewValue;
            }
        }
        public virtual void setWasReligionHead(ReligionType eNewValue)
        {
            if (mpCurrentData.meWasReligionHead != eNewValue)
            {
                updateLastData(DirtyType.meWasReligionHead, mpCurrentData.meWasReligionHead, ref mpLastUpdateData.meWasReligionHead);
                mpCurrentData.meWasReligionHead = eNewValue;
            }
        }

        //
        // COGNOMEN
        //
        public virtual CognomenType getCognomen()
        {
            return mpCurrentData.meCognomen;
        }
        public virtual bool hasCognomen()
        {
            return getCognomen() != CognomenType.NONE;
        }
        public virtual InfoCognomen cognomen()
        {
            // Returns null when no cognomen is held.
            return hasCognomen() ? infos().cognomen(getCognomen()) : null;
        }
        public virtual void loadCognomen(CognomenType eNewValue)
        {
            if (getCognomen() != eNewValue)
            {
                updateLastData(DirtyType.meCognomen, mpCurrentData.meCognomen, ref mpLastUpdateData.meCognomen);
                mpCurrentData.meCognomen = eNewValue;
            }
        }
        /// <summary>
        /// The cognomen history: the cognomen held from that turn on.
        /// </summary>
        public virtual void setCognomenTurn(int iTurn, CognomenType eCognomen)
        {
            // Unlike the other setters, this records and writes even when the value is unchanged.
            // The cognomen is stored as an int under the turn key.
            updateLastData(DirtyType.mdCognomenTurn, mpCurrentData.mdCognomenTurn, ref mpLastUpdateData.mdCognomenTurn);
            mpCurrentData.mdCognomenTurn[iTurn] = (int)eCognomen;
        }

        //
        // RATINGS, STATS, TRAITS
        //
        public virtual int getRating(RatingType eRating)
        {
            return mpCurrentData.maiRating[(int)eRating];
        }
        public virtual void loadRating(RatingType eRating, int iValue)
        {
            if (getRating(eRating) != iValue)
            {
                // The whole rating array is passed to updateLastData, not only the changed
                // element.
                updateLastData(DirtyType.maiRating, mpCurrentData.maiRating, ref mpLastUpdateData.maiRating);
                mpCurrentData.maiRating[(int)eRating] = iValue;
            }
        }
        public virtual int getRatingAttackModifierTotal()
        {
            int iTotal = 0;
            // Each rating is weighted by its info's attack modifier and the products are summed.
            // Example: ratings 3 and 2 with modifiers 5 and 0 give 15. A negative modifier lowers
            // the total.
            for (RatingType eRating = 0; eRating < infos().ratingsNum(); eRating++)
            {
                iTotal += getRating(eRating) * infos().rating(eRating).miAttackModifier;
            }
            return iTotal;
        }
        public virtual int getRatingDefenseModifierTotal()
        {
            int iTotal = 0;
            // Same sum as the attack total, but using each rating's defense modifier.
            for (RatingType eRating = 0; eRating < infos().ratingsNum(); eRating++)
            {
                iTotal += getRating(eRating) * infos().rating(eRating).miDefenseModifier;
            }
            return iTotal;
        }

        public virtual int getStat(StatType eStat)
        {
            return mpCurrentData.maiStat[(int)eStat];
        }
        public virtual void loadStat(StatType eStat, int iValue)
        {
            if (getStat(eStat) != iValue)
            {
                updateLastData(DirtyType.maiStat, mpCurrentData.maiStat, ref mpLastUpdateData.maiStat);
                mpCurrentData.maiStat[(int)eStat] = iValue;
            }
        }

        public virtual ReadOnlyList<TraitType> getTraits()
        {
            // The set is copied into a new list before wrapping, so the result cannot change the
            // stored traits.
            return new ReadOnlyList<TraitType>(new List<TraitType>(mpCurrentData.mseTraits));
        }
        public virtual void getTraits(List<TraitType> aeTraits)
        {
            // Appends to the caller's list without clearing it first.
            aeTraits.AddRange(mpCurrentData.mseTraits);
        }
        public virtual bool hasTrait(TraitType eTrait)
        {
            return mpCurrentData.mseTraits.Contains(eTrait);
        }
        public virtual void loadTrait(TraitType eTrait)
        {
            // NONE is refused and a trait already held is ignored, so the set never holds
            // duplicates.
            if (eTrait != TraitType.NONE && !hasTrait(eTrait))
            {
                updateLastData(DirtyType.mseTraits, mpCurrentData.mseTraits, ref mpLastUpdateData.mseTraits);
                mpCurrentData.mseTraits.Add(eTrait);
            }
        }
        /// <summary>
        /// A trait change moves the character's effects, so they are taken off before and put
        /// back after, and opinions follow.
        /// </summary>
        public virtual void addTrait(TraitType eTrait)
        {
            if (eTrait != TraitType.NONE && !hasTrait(eTrait))
            {
                // The order matters. Effects are removed under the old trait set, the set changes,
                // and effects are re-added under the new set. Example: a governor with trait A
                // (effect E) who gains trait B (effect F) sees E go -1 then +1, and F go +1.
                // Skipping the first call would count E twice.
                resetEffects(-1);
                loadTrait(eTrait);
                resetEffects(1);
                updateOpinionAll();
            }
        }
        public virtual void removeTrait(TraitType eTrait)
        {
            if (hasTrait(eTrait))
            {
                resetEffects(-1);
                // Records and removes directly, with no load method in between, inside the same
                // off/on bracket as addTrait.
                updateLastData(DirtyType.mseTraits, mpCurrentData.mseTraits, ref mpLastUpdateData.mseTraits);
                mpCurrentData.mseTraits.Remove(eTrait);
                resetEffects(1);
                updateOpinionAll();
            }
        }
        /// <summary>
        /// The character's archetype is its trait that is marked as one.
        /// </summary>
        public virtual TraitType getArchetype()
        {
            // Returns the first archetype trait in the set's enumeration order, or NONE if no held
            // trait is marked as one.
            foreach (TraitType eTrait in mpCurrentData.mseTraits)
            {
                if (infos().trait(eTrait).mbArchetype)
                {
                    return eTrait;
                }
            }
            return TraitType.NONE;
        }
        protected virtual bool hasTraitWith(Predicate<InfoTrait> pTest)
        {
            // Stops at the first trait whose info passes the test; an empty set gives false.
            foreach (TraitType eTrait in mpCurrentData.mseTraits)
            {
                if (pTest(infos().trait(eTrait)))
                {
                    return true;
                }
            }
            return false;
        }
        public virtual bool hasTraitDieProb()
        {
            return hasTraitWith(x => x.miDieProb > 0);
        }
        public virtual bool hasTraitNoBirth()
        {
            return hasTraitWith(x => x.mbNoBirth);
        }
        public virtual bool hasTraitNoFamilyHead()
        {
            return hasTraitWith(x => x.mbNoFamilyHead);
        }
        public virtual bool hasTraitNoHeir()
        {
            return hasTraitWith(x => x.mbNoHeir);
        }
        public virtual bool hasTraitNoReligion()
        {
            return hasTraitWith(x => x.mbNoReligion);
        }
        public virtual bool hasTraitNoReligionHead()
        {
            return hasTraitWith(x => x.mbNoReligionHead);
        }

        /// <summary>
        /// Puts on (iChange 1) or takes off (-1) what the character gives the city it governs:
        /// each trait's governor effect.
        /// </summary>
        protected virtual void resetEffects(int iChange)
        {
            // A character who governs no city changes nothing.
            City pCity = cityGovernor();
            if (pCity != null)
            {
                foreach (TraitType eTrait in mpCurrentData.mseTraits)
                {
                    EffectCityType eEffect = infos().trait(eTrait).meGovernorEffectCity;
                    if (eEffect != EffectCityType.NONE)
                    {
                        // Each trait with a governor effect moves that effect's count by iChange.
                        // Two traits sharing one effect therefore move it by two.
                        pCity.changeEffectCityCount(eEffect, iChange);
                    }
                }
            }
        }

        /// <summary>
        /// Enough XP for the next level raises the level; an automatic upgrade (bAuto) takes every
        /// level the XP allows at once.
        /// </summary>
        public virtual void testUpgrade(bool bAuto)
        {
            // The threshold is the XP needed for the level above the current one. Example: XP 250
            // at level 1, with level 2 at 100, level 3 at 200 and level 4 at 400. An automatic
            // upgrade ends at level 3; a manual one stops at level 2.
            while (getXP() >= infos().utils().getLevelXP(getLevel() + 1))
            {
                incrementLevel();
                if (!bAuto)
                {
                    break;
                }
            }
        }

        //
        // SPOUSES, CHILDREN, RELATIONSHIPS
        //
        public virtual List<int> getSpouses()
        {
            // Returns the stored list itself, not a copy. Adding to it directly would skip the
            // updateLastData call that loadSpouse makes.
            return mpCurrentData.maiSpouses;
        }
        public virtual bool isSpouseOf(Character pCharacter)
        {
            // A null character gives false rather than a lookup.
            return pCharacter != null && getSpouses().Contains(pCharacter.getID());
        }
        public virtual void loadSpouse(int iCharacterID)
        {
            // Duplicate IDs are ignored.
            if (!getSpouses().Contains(iCharacterID))
            {
                updateLastData(DirtyType.maiSpouses, mpCurrentData.maiSpouses, ref mpLastUpdateData.maiSpouses);
                mpCurrentData.maiSpouses.Add(iCharacterID);
            }
        }
        public virtual List<int> getChildren()
        {
            // Like getSpouses, this returns the stored list itself.
            return mpCurrentData.maiChildren;
        }
        public virtual void loadChild(int iCharacterID)
        {
            if (!getChildren().Contains(iCharacterID))
            {
                updateLastData(DirtyType.maiChildren, mpCurrentData.maiChildren, ref mpLastUpdateData.maiChildren);
                mpCurrentData.maiChildren.Add(iCharacterID);
            }
        }
        public virtual void loadRelationshipData(RelationshipData pRelationship)
        {
            // Always recorded and appended, with no duplicate check, so loading the same
            // relationship twice stores it twice.
            updateLastData(DirtyType.mlRelationships, mpCurrentData.mlRelationships, ref mpLastUpdateData.mlRelationships);
            mpCurrentData.mlRelationships.Add(pRelationship);
        }

        //
        // EVENTS
        //
        public virtual bool isEventStoryOption(EventOptionType eOption)
        {
            return mpCurrentData.mseEventStoryOption.Contains(eOption);
        }
        public virtual void addEventStoryOption(EventOptionType eOption)
        {
            if (!isEventStoryOption(eOption))
            {
                updateLastData(DirtyType.mseEventStoryOption, mpCurrentData.mseEventStoryOption, ref mpLastUpdateData.mseEventStoryOption);
                mpCurrentData.mseEventStoryOption.Add(eOption);
            }
        }
        public virtual int getEventStoryTurn(EventStoryType eEvent)
        {
            // An event never set gives -1.
            return mpCurrentData.mdEventStoryTurn.TryGetValue(eEvent, out int iTurn) ? iTurn : -1;
        }
        public virtual void setEventStoryTurn(EventStoryType eEvent, int iTurn)
        {
            // Because unset reads as -1, setting -1 on an unset event writes nothing.
            if (getEventStoryTurn(eEvent) != iTurn)
            {
                updateLastData(DirtyType.mdEventStoryTurn, mpCurrentData.mdEventStoryTurn, ref mpLastUpdateData.mdEventStoryTurn);
                mpCurrentData.mdEventStoryTurn[eEvent] = iTurn;
            }
        }

        //
        // JOBS
        //
        /// <summary>
        /// The council seat the character holds for its player, NONE when it holds none.
        /// </summary>
        public virtual CouncilType getCouncil()
        {
            // The seat is found by scanning the player's council slots for this character's ID. A
            // character without a player has no seat.
            if (hasPlayer())
            {
                for (CouncilType eCouncil = 0; eCouncil < infos().councilsNum(); eCouncil++)
                {
                    if (player().getCouncilCharacter(eCouncil) == getID())
                    {
                        return eCouncil;
                    }
                }
            }
            return CouncilType.NONE;
        }
        public virtual bool isCouncil()
        {
            return getCouncil() != CouncilType.NONE;
        }
        public virtual void setDeadCouncil(CouncilType eNewValue)
        {
            if (mpCurrentData.meDeadCouncil != eNewValue)
            {
                updateLastData(DirtyType.meDeadCouncil, mpCurrentData.meDeadCouncil, ref mpLastUpdateData.meDeadCouncil);
                mpCurrentData.meDeadCouncil = eNewValue;
            }
        }
        public virtual CourtierType getCourtier()
        {
            return mpCurrentData.meCourtier;
        }
        public virtual bool isCourtier()
        {
            return getCourtier() != CourtierType.NONE;
        }
        public virtual void loadCourtier(CourtierType eNewValue)
        {
            if (getCourtier() != eNewValue)
            {
                updateLastData(DirtyType.meCourtier, mpCurrentData.meCourtier, ref mpLastUpdateData.meCourtier);
                mpCurrentData.meCourtier = eNewValue;
            }
        }
        /// <summary>
        /// A job is any post: council seat, court position, general, governor or agent.
        /// </summary>
        public virtual bool isJob()
        {
            // The checks short-circuit left to right; the council check scans the player's seats.
            return isCouncil() || isCourtier() || isUnitGeneral() || isCityGovernor() || isCityAgent();
        }
        public virtual void clearJobs()
        {
            // Each post is cleared on both sides: the player's council slot, the unit's and city's
            // links to this character, and this character's own unit and city IDs.
            CouncilType eCouncil = getCouncil();
            if (eCouncil != CouncilType.NONE)
            {
                player().setCouncilCharacter(eCouncil, -1);
            }
            loadCourtier(CourtierType.NONE);
            unitGeneral()?.setGeneralID(-1);
            setUnitGeneralID(-1);
            cityGovernor()?.setGovernorID(-1);
            setCityGovernorID(-1);
            leaveCityAgent();
        }
        /// <summary>
        /// An adult of the city's player, not its leader and free of other posts, may govern it if it can have a governor.
        /// </summary>
        public virtual bool canMakeGovernor(City pCity)
        {
            // pCity is tested for null before it is used, so a null city gives false. The city
            // must belong to the character's own player.
            return isAlive() && isAdult() && hasPlayer() && !isLeader() && !isJob() && pCity != null && pCity.getPlayer() == getPlayer() && pCity.canHaveGovenor();
        }
        /// <summary>
        /// An adult free of other posts may be an agent in another player's city.
        /// </summary>
        public virtual bool canMakeAgent(City pCity)
        {
            // Unlike canMakeGovernor, the city must belong to a different player, and the city's
            // canHaveGovenor is not checked.
            return isAlive() && isAdult() && hasPlayer() && !isLeader() && !isJob() && pCity != null && pCity.getPlayer() != getPlayer();
        }

        //
        // OPINION
        //
        public virtual void updateOpinionPlayer()
        {
            if (hasPlayer())
            {
                player().updateCharacterOpinion(this);
            }
        }
        public virtual void updateOpinionAll()
        {
            // Refreshes the player's opinion first, then the family's.
            updateOpinionPlayer();
            updateFamilyOpinion();
        }

        //
        // NAME
        //
        /// <summary>
        /// What follows the name: the character's post or job and age, each shown when asked for.
        /// </summary>
        public virtual TextVariable getFullNameExtraVariable(Player pActivePlayer, Player pPlayerRelation, bool bPosition, bool bAge, bool bLinks)
        {
            // Starts as null; if no part applies, the result is null.
            TextVariable pExtra = null;
            if (bPosition)
            {
                // A leader shows only the leader text; the heir text is used only when the
                // character is not the leader.
                if (isLeader())
                {
                    pExtra = HelpText.concatenate(pExtra, "TEXT_CHARACTER_LEADER".TEXTVAR(TextManager));
                }
                else if (isHeir())
                {
                    pExtra = HelpText.concatenate(pExtra, "TEXT_CHARACTER_HEIR".TEXTVAR(TextManager));
                }
            }
            // Age is added only for a living character.
            if (bAge && isAlive())
            {
                pExtra = HelpText.concatenate(pExtra, "TEXT_CHARACTER_AGE".TEXTVAR(TextManager, getAge().TEXTVAR()));
            }
            return pExtra;
        }

        /// <summary>
        /// The full name written into output: name, cognomen or nickname and, when asked for,
        /// the job and age.
        /// </summary>
        public virtual StringBuilder getFullName(StringBuilder output, Player pActivePlayer, bool bCognomen = true, Player pPlayerRelation = null,
            bool bJob = false, bool bAge = false, bool bSkipNation = false, bool bIncludeSkull = true, bool bFamilyCrest = true, bool bArchetypeCrest = false, bool bLinks = true)
        {
            // The name variable is built from these flags and then written into output by
            // TextManager.TEXT, which returns the builder.
            TextVariable pName = getNameVariable(pActivePlayer, bFamilyCrest, bCognomen, pPlayerRelation, bJob, bAge, bLinks);
            return TextManager.TEXT(output, pName);
        }
    }
}
