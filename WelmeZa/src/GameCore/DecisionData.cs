/*
 * Plain records describing a decision waiting for a player, with one subclass per decision kind.
 * The base class holds the kind and an ID. Each subclass constructor passes its fixed DecisionType
 * to the base and copies its arguments into fields. Afterwards the fields are only read through
 * virtual getters. Getters that take an index read straight from the copied lists and throw when
 * the index is out of range, except getSubject, getTrait and getRating, which return a fallback
 * value instead.
 */
using System;
using System.Collections.Generic;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    /// <summary>
    /// A decision waiting for a player: its kind and an ID unique within the player's list.
    /// </summary>
    public class DecisionData
    {
        public DecisionType meType = DecisionType.NONE;
        /// <summary>
        /// The constructor leaves this at -1, and getID returns whatever value it holds.
        /// </summary>
        public int miID = -1;

        /// <summary>
        /// Only the kind is set here. Subclasses pass their fixed DecisionType, so a subclass
        /// instance always reports its own kind.
        /// </summary>
        public DecisionData(DecisionType eType)
        {
            meType = eType;
        }

        public virtual int getID()
        {
            return miID;
        }
        public virtual DecisionType getType()
        {
            return meType;
        }
    }

    /// <summary>
    /// An event story offered to the player: its options and the subjects (character IDs and
    /// other references, as text) the options act on.
    /// </summary>
    public class EventStoryDecision : DecisionData
    {
        protected EventStoryType meEventStory;
        /// <summary>
        /// The index passed to getEventOption selects from this list. Its order is the order the
        /// caller supplied.
        /// </summary>
        protected List<EventOptionType> maeOptions = new List<EventOptionType>();
        protected List<string> mazSubjects = new List<string>();

        /// <summary>
        /// AddRange copies the elements, so later changes to the caller's lists do not reach this
        /// decision. A null list argument throws ArgumentNullException.
        /// </summary>
        public EventStoryDecision(EventStoryType eEventStory, List<EventOptionType> aeOptions, List<string> azSubjects) : base(DecisionType.EVENT_STORY)
        {
            meEventStory = eEventStory;
            maeOptions.AddRange(aeOptions);
            mazSubjects.AddRange(azSubjects);
        }

        public virtual EventStoryType getEventStory()
        {
            return meEventStory;
        }
        public virtual int getNumEventOptions()
        {
            return maeOptions.Count;
        }
        public virtual EventOptionType getEventOption(int iIndex)
        {
            // Unlike getSubject, an index outside the options list throws
            // ArgumentOutOfRangeException.
            return maeOptions[iIndex];
        }
        /// <summary>
        /// Null past the last subject.
        /// </summary>
        public virtual string getSubject(int iIndex)
        {
            // A negative index also returns null. For example, with 2 subjects, index 2 or index
            // -1 both give null.
            return (iIndex >= 0 && iIndex < mazSubjects.Count) ? mazSubjects[iIndex] : null;
        }
    }

    /// <summary>
    /// A choice of one item (a council seat, a general, a governor...) for a vacated post.
    /// </summary>
    public class ChooseItemDecision : DecisionData
    {
        protected string mzTitle;
        protected string mzText;
        protected int miTileID;
        protected string mzPrompt;
        protected ItemType meItemType;
        protected int miItemData;
        protected int miItemData2;

        /// <summary>
        /// No text is checked or copied here; the strings are kept as given, including null.
        /// </summary>
        public ChooseItemDecision(string zTitle, string zText, int iTileID, string zPrompt, ItemType eItemType, int iItemData, int iItemData2) : base(DecisionType.CHOOSE_ITEM)
        {
            mzTitle = zTitle;
            mzText = zText;
            miTileID = iTileID;
            mzPrompt = zPrompt;
            meItemType = eItemType;
            miItemData = iItemData;
            miItemData2 = iItemData2;
        }

        public virtual string getTitle()
        {
            return mzTitle;
        }
        public virtual int getTileID()
        {
            return miTileID;
        }
        public virtual string getPrompt()
        {
            return mzPrompt;
        }
        public virtual ItemType getItemType()
        {
            return meItemType;
        }
        public virtual int getItemData()
        {
            return miItemData;
        }
    }

    /// <summary>
    /// The ambitions offered to the leader, each a goal, possibly for a family.
    /// </summary>
    public class AmbitionDecision : DecisionData
    {
        /// <summary>
        /// Each pair stores the family in First and the goal in Second.
        /// </summary>
        protected List<PairStruct<FamilyType, GoalType>> maAmbitions = new List<PairStruct<FamilyType, GoalType>>();

        public AmbitionDecision(List<PairStruct<FamilyType, GoalType>> aAmbitions) : base(DecisionType.CHOOSE_AMBITION)
        {
            maAmbitions.AddRange(aAmbitions);
        }

        public virtual int getNumAmbitions()
        {
            return maAmbitions.Count;
        }
        /// <summary>
        /// Both out values come from the same pair, so they always match each other. An index
        /// outside the list throws before either value is assigned.
        /// </summary>
        public virtual void getAmbition(int iIndex, out FamilyType eFamily, out GoalType eGoal)
        {
            eFamily = maAmbitions[iIndex].First;
            eGoal = maAmbitions[iIndex].Second;
        }
    }

    /// <summary>
    /// The families a new city may be given to.
    /// </summary>
    public class CityFamilyDecision : DecisionData
    {
        protected int miCityID;
        protected List<FamilyType> maeFamilies = new List<FamilyType>();

        /// <summary>
        /// The families are copied into a list owned by the decision, so the caller may reuse or
        /// clear its own list afterwards.
        /// </summary>
        public CityFamilyDecision(int iCityID, List<FamilyType> aeFamilies) : base(DecisionType.CITY_FAMILY)
        {
            miCityID = iCityID;
            maeFamilies.AddRange(aeFamilies);
        }

        public virtual int getCityID()
        {
            return miCityID;
        }
        public virtual int getNumFamilies()
        {
            return maeFamilies.Count;
        }
        /// <summary>
        /// Returns the same count as getNumFamilies, so either method can size the option list.
        /// Option i is getFamily(i).
        /// </summary>
        public virtual int getNumOptions()
        {
            return maeFamilies.Count;
        }
        public virtual FamilyType getFamily(int iIndex)
        {
            return maeFamilies[iIndex];
        }
    }

    /// <summary>
    /// A diplomacy offered by another player or a tribe, with the money it comes with.
    /// </summary>
    public class DiplomacyDecision : DecisionData
    {
        protected DiplomacyType meDiplomacy;
        protected PlayerType mePlayer;
        protected TribeType meTribe;
        protected int miMoney;

        public DiplomacyDecision(DiplomacyType eDiplomacy, PlayerType ePlayer, TribeType eTribe, int iMoney) : base(DecisionType.OFFER_DIPLOMACY)
        {
            meDiplomacy = eDiplomacy;
            mePlayer = ePlayer;
            meTribe = eTribe;
            miMoney = iMoney;
        }

        public virtual DiplomacyType getDiplomacy()
        {
            return meDiplomacy;
        }
        public virtual PlayerType getPlayer()
        {
            return mePlayer;
        }
        public virtual TeamType getTeam(Game pGame)
        {
            // If the player lookup returns null, the null-conditional operator makes the whole
            // expression fall back to TeamType.NONE. A null pGame still throws
            // NullReferenceException.
            return pGame.player(mePlayer)?.getTeam() ?? TeamType.NONE;
        }
        public virtual TribeType getTribe()
        {
            return meTribe;
        }
        public virtual int getMoney()
        {
            return miMoney;
        }
    }

    /// <summary>
    /// A character's level up: a trait or a rating to raise.
    /// </summary>
    public class UpgradeCharacterDecision : DecisionData
    {
        protected int miCharacterID;
        protected List<TraitType> maeTraits = new List<TraitType>();
        protected List<RatingType> maeRatings = new List<RatingType>();

        /// <summary>
        /// The two lists are copied separately and may differ in length. getNumUpgrades and the
        /// index getters handle the shorter one.
        /// </summary>
        public UpgradeCharacterDecision(int iCharacterID, List<TraitType> aeTraits, List<RatingType> aeRatings) : base(DecisionType.UPGRADE_CHARACTER)
        {
            miCharacterID = iCharacterID;
            maeTraits.AddRange(aeTraits);
            maeRatings.AddRange(aeRatings);
        }

        public virtual int getCharacterID()
        {
            return miCharacterID;
        }
        /// <summary>
        /// Each upgrade is a trait, a rating, or both at the same index.
        /// </summary>
        public virtual int getNumUpgrades()
        {
            // For example, 3 traits and 1 rating give 3 upgrades. Index 0 has both a trait and a
            // rating, while indexes 1 and 2 return RatingType.NONE for the rating.
            return Math.Max(maeTraits.Count, maeRatings.Count);
        }
        public virtual TraitType getTrait(int iIndex)
        {
            // Only the upper bound is checked, so a negative index reaches the list indexer and
            // throws.
            return (iIndex < maeTraits.Count) ? maeTraits[iIndex] : TraitType.NONE;
        }
        public virtual RatingType getRating(int iIndex)
        {
            // An index past the end of the ratings list gives RatingType.NONE, the same way
            // getTrait falls back to TraitType.NONE.
            return (iIndex < maeRatings.Count) ? maeRatings[iIndex] : RatingType.NONE;
        }
    }

    /// <summary>
    /// The archetypes a character may take.
    /// </summary>
    public class ArchetypeDecision : DecisionData
    {
        protected int miCharacterID;
        /// <summary>
        /// The archetypes are stored as TraitType values, so getArchetype returns a trait.
        /// </summary>
        protected List<TraitType> maeArchetypes = new List<TraitType>();

        public ArchetypeDecision(int iCharacterID, List<TraitType> aeArchetypes) : base(DecisionType.CHOOSE_ARCHETYPE)
        {
            miCharacterID = iCharacterID;
            maeArchetypes.AddRange(aeArchetypes);
        }

        public virtual int getCharacterID()
        {
            return miCharacterID;
        }
        public virtual int getNumArchetypes()
        {
            return maeArchetypes.Count;
        }
        public virtual TraitType getArchetype(int iIndex)
        {
            // An index outside the list throws. Use getNumArchetypes to bound the loop.
            return maeArchetypes[iIndex];
        }
    }
}
