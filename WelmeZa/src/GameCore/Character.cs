/*
 * Implements the character side of the game core: it loads a character from saved XML, reads and
 * writes its per-turn data, and answers questions about family ties, leadership, succession and
 * eligibility for offices. Most state lives in mpCurrentData; every setter writes only on change
 * and first hands the old value to updateLastData under a DirtyType. Kinship queries are built
 * from parent and spouse IDs, resolved through game().character(). The simple tests (child,
 * sibling, in-law, step) feed getCharacterRelation, which checks them in a fixed priority order.
 * Position setters also trigger opinion and goal updates on the game and owning player.
 */
using System;
using System.Linq;
using System.Xml;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
	public partial class Character : GameCoreObject
	{
		/// <summary>
		/// Dispatches on each child element's name; unknown names are skipped, and int.Parse throws
		/// on malformed numeric text. Type-named values go through getTypeFromSave, while list
		/// sections hold one grandchild per entry.
		/// </summary>
		public virtual void readGameXML(XmlNode pNode)
		{
			foreach (XmlNode pChildNode in pNode.ChildNodes)
			{
				if (pChildNode.Name == "Suffix")
				{
					setSuffix(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Nickname")
				{
					loadNickname(pChildNode.InnerText);
				}
				else if (pChildNode.Name == "Title")
				{
					setTitle(infos().getTypeFromSave<TitleType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Portrait")
				{
					setCharacterPortrait(infos().getTypeFromSave<CharacterPortraitType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "CustomName")
				{
					setCustomName(pChildNode.InnerText);
				}
				else if (pChildNode.Name == "XP")
				{
					setXP(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Level")
				{
					setLevel(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "FatherID")
				{
					setFatherID(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "MotherID")
				{
					setMotherID(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "BirthFatherID")
				{
					setBirthFatherID(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "BirthMotherID")
				{
					setBirthMotherID(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "DeathTurn")
				{
					setDeathTurn(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "LeaderTurn")
				{
					setLeaderTurn(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "AbdicateTurn")
				{
					setAbdicateTurn(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "SafeTurn")
				{
					setSafeTurn(int.Parse(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Royal")
				{
					// Royal, Temporary, Infertile and Retired are presence flags: the element's
					// text is ignored, and a missing element leaves the current value unchanged.
					setRoyal(true);
				}
				else if (pChildNode.Name == "Temporary")
				{
					loadTemporary(true);
				}
				else if (pChildNode.Name == "Infertile")
				{
					makeInfertile();
				}
				else if (pChildNode.Name == "Retired")
				{
					setRetired(true);
				}
				else if (pChildNode.Name == "Nation")
				{
					setNation(infos().getTypeFromSave<NationType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Tribe")
				{
					loadTribe(infos().getTypeFromSave<TribeType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Religion")
				{
					loadReligion(infos().getTypeFromSave<ReligionType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "WasReligionHead")
				{
					setWasReligionHead(infos().getTypeFromSave<ReligionType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Family")
				{
					loadFamily(infos().getTypeFromSave<FamilyType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "WasFamilyHead")
				{
					setWasFamilyHead(infos().getTypeFromSave<FamilyType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Cognomen")
				{
					loadCognomen(infos().getTypeFromSave<CognomenType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Courtier")
				{
					loadCourtier(infos().getTypeFromSave<CourtierType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "DeadCouncil")
				{
					setDeadCouncil(infos().getTypeFromSave<CouncilType>(pChildNode.InnerText));
				}
				else if (pChildNode.Name == "Rating")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						// In Rating, Stat, Trait and the event sections, the grandchild's element
						// name is the type key; names that resolve to NONE are skipped rather than
						// raising an error.
						RatingType eRating = infos().getTypeFromSave<RatingType>(pGrandChildNode.Name);

						if (eRating != RatingType.NONE)
						{
							loadRating(eRating, int.Parse(pGrandChildNode.InnerText));
						}
					}
				}
				else if (pChildNode.Name == "Stat")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						StatType eStat = infos().getTypeFromSave<StatType>(pGrandChildNode.Name);

						if (eStat != StatType.NONE)
						{
							loadStat(eStat, int.Parse(pGrandChildNode.InnerText));
						}
					}
				}
				else if (pChildNode.Name == "Trait")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						TraitType eTrait = infos().getTypeFromSave<TraitType>(pGrandChildNode.Name);

						if (eTrait != TraitType.NONE)
						{
							loadTrait(eTrait);
						}
					}
				}
				else if (pChildNode.Name == "EventStoryOption")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						EventOptionType eOption = infos().getTypeFromSave<EventOptionType>(pGrandChildNode.Name);

						if (eOption != EventOptionType.NONE)
						{
							addEventStoryOption(eOption);
						}
					}
				}
				else if (pChildNode.Name == "EventStoryTurn")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						EventStoryType eEvent = infos().getTypeFromSave<EventStoryType>(pGrandChildNode.Name);

						if (eEvent != EventStoryType.NONE)
						{
							setEventStoryTurn(eEvent, int.Parse(pGrandChildNode.InnerText));
						}
					}
				}
				else if (pChildNode.Name == "Spouses")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						loadSpouse(int.Parse(pGrandChildNode.InnerText));
					}
				}
				else if (pChildNode.Name == "Children")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						loadChild(int.Parse(pGrandChildNode.InnerText));
					}
				}
				else if (pChildNode.Name == "RelationshipList")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						// Relationship entries that ReadGameXML returns as null are dropped.
						RelationshipData pRelationship = RelationshipData.ReadGameXML(pGrandChildNode, infos());

						if (pRelationship != null)
						{
							loadRelationshipData(pRelationship);
						}
					}
				}
				else if (pChildNode.Name == "CognomenHistory")
				{
					foreach (XmlNode pGrandChildNode in pChildNode.ChildNodes)
					{
						// The grandchild name minus its first character is parsed as the turn, and
						// the inner text is cast straight to CognomenType by number, not resolved
						// through getTypeFromSave.
						setCognomenTurn(int.Parse(pGrandChildNode.Name.Substring(1)), (CognomenType)int.Parse(pGrandChildNode.InnerText));
					}
				}
			}
		}

		/// <summary>
		/// Location follows the first role found in the order general, governor, agent; a character
		/// with none of these returns null.
		/// </summary>
		public virtual Tile tile()
		{
			if (isUnitGeneral())
			{
				return unitGeneral().tile();
			}
			else if (isCityGovernor())
			{
				return cityGovernor().tile();
			}
			else if (isCityAgent())
			{
				return cityAgent().tile();
			}

			return null;
		}

		public virtual bool isLeader()
		{
			if (hasPlayer())
			{
				return (player().leader() == this);
			}
			return false;
		}

		/// <summary>
		/// Returns -1 for non-leaders; otherwise a linear scan over the player's leader list
		/// returns the first index holding this character.
		/// </summary>
		public virtual int getLeaderIndex()
		{
			if (isLeader() == true)
			{
				for (int i = 0; i < player().getNumLeaders(); i++)
				{
					if (player().leaderAtIndex(i) == this)
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Resolves each spouse ID through game().character and dereferences the result without a
		/// null check.
		/// </summary>
		public virtual bool isLeaderSpouse()
		{
			foreach (int iCharacterID in getSpouses())
			{
				Character spouse = game().character(iCharacterID);
				if (spouse.isLeader())
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool isHeir()
		{
			if (hasPlayer())
			{
				return (player().heir() == this);
			}
			return false;
		}

		public virtual bool isHeirSpouse()
		{
			foreach (int iCharacterID in getSpouses())
			{
				Character spouse = game().character(iCharacterID);
				if (spouse.isHeir())
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool isLeaderOrSpouse()
		{
			return (isLeader() || isLeaderSpouse());
		}
		public virtual bool isLeaderOrHeir()
		{
			return (isLeader() || isHeir());
		}
		public virtual bool isLeaderOrSuccessor()
		{
			return (isLeader() || isSuccessor());
		}
		public virtual bool isLeaderOrSpouseOrHeir()
		{
			return (isLeader() || isLeaderSpouse() || isHeir());
		}
		public virtual bool isLeaderOrSpouseOrSuccessor()
		{
			return (isLeader() || isLeaderSpouse() || isSuccessor());
		}

		/// <summary>
		/// Depth-first search up the parent links: the father's whole line is searched before the
		/// mother's, and the first match is returned as a generation count. For example, the
		/// father's father gives 2. If the target appears in both lines, the father-line depth wins
		/// even when the mother line is shorter. Returns 0 when the target is not an ancestor.
		/// </summary>
		public virtual int getAncestorLevel(Character pCharacter, int iLevel = 1)
		{
			Character pParent = father();

			if (pParent != null)
			{
				if (getFatherID() == pCharacter.getID())
				{
					return iLevel;
				}
				else
				{
					int iGenerationsDepth = pParent.getAncestorLevel(pCharacter, iLevel + 1);

					if (iGenerationsDepth > 0)
					{
						return iGenerationsDepth;
					}
				}
			}

			pParent = mother();

			if (pParent != null)
			{
				if (getMotherID() == pCharacter.getID())
				{
					return iLevel;
				}
				else
				{
					int iGenerationsDepth = pParent.getAncestorLevel(pCharacter, iLevel + 1);

					if (iGenerationsDepth > 0)
					{
						return iGenerationsDepth;
					}
				}
			}

			return 0;
		}

		public virtual bool isChildOf(Character pCharacter)
		{
			return getAncestorLevel(pCharacter) == 1;
		}

		public virtual bool isGrandchildOf(Character pCharacter)
		{
			return getAncestorLevel(pCharacter) == 2;
		}

		public virtual bool isDescendantOf(Character pCharacter)
		{
			return getAncestorLevel(pCharacter) > 0;
		}

		/// <summary>
		/// Searches from this character for a descendant of itself at least iMinLevel generations
		/// down. With iMinLevel 2, a child fails the test (level 1) but the search recurses into
		/// that child's children, and a grandchild at level 2 passes.
		/// </summary>
		public virtual bool hasDescendants(int iMinLevel = 1)
		{
			 return findDescendantOf(this, iMinLevel);
		}

		public virtual bool findDescendantOf(Character pCharacter, int iMinLevel)
		{
			// Any iMinLevel of 0 or less succeeds here at once, because getAncestorLevel never
			// returns a negative value.
			if (getAncestorLevel(pCharacter) >= iMinLevel)
			{
				return true;
			}

			foreach (int iChildID in getChildren())
			{
				Character child = game().character(iChildID);
				if (child.findDescendantOf(pCharacter, iMinLevel))
				{
					return true;
				}
			}

			return false;
		}

		public virtual bool isSiblingOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			if (pCharacter == this)
			{
				return false;
			}

			// At least one parent must be known, but the comparison uses raw IDs. Two characters
			// who share a mother and both have no father (-1 == -1) therefore count as full
			// siblings.
			if (hasFather() || hasMother())
			{
				if (getFatherID() == pCharacter.getFatherID() &&
					getMotherID() == pCharacter.getMotherID())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True when one known parent is shared and the other parent differs or is unknown on
		/// either side. For example, same father with mothers 7 and 9 gives true, while same father
		/// and same mother falls through to false.
		/// </summary>
		public virtual bool isHalfSiblingOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			if (hasFather())
			{
				if (getFatherID() == pCharacter.getFatherID())
				{
					if (!hasMother() || !pCharacter.hasMother() || getMotherID() != pCharacter.getMotherID())
					{
						return true;
					}
				}
			}

			if (hasMother())
			{
				if (getMotherID() == pCharacter.getMotherID())
				{
					if (!hasFather() || !pCharacter.hasFather() || getFatherID() != pCharacter.getFatherID())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Any shared known parent is enough. No identity check is made, so a character with a
		/// known parent matches itself. isCousinOf relies on this, which lets characters who share
		/// a parent also pass the cousin test.
		/// </summary>
		public virtual bool isAnySiblingOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			if (hasFather())
			{
				if (getFatherID() == pCharacter.getFatherID())
				{
					return true;
				}
			}

			if (hasMother())
			{
				if (getMotherID() == pCharacter.getMotherID())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Tries all four pairings of this character's parents against the other's parents.
		/// getCharacterRelation tests sibling relations first, so siblings who also pass here still
		/// report as siblings.
		/// </summary>
		public virtual bool isCousinOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			Character pCharacterFather = pCharacter.father();
			Character pCharacterMother = pCharacter.mother();

			Character pFather = father();

			if (pFather != null)
			{
				if (pCharacterFather != null)
				{
					if (pFather.isAnySiblingOf(pCharacterFather))
					{
						return true;
					}
				}

				if (pCharacterMother != null)
				{
					if (pFather.isAnySiblingOf(pCharacterMother))
					{
						return true;
					}
				}
			}

			Character pMother = mother();

			if (pMother != null)
			{
				if (pCharacterFather != null)
				{
					if (pMother.isAnySiblingOf(pCharacterFather))
					{
						return true;
					}
				}

				if (pCharacterMother != null)
				{
					if (pMother.isAnySiblingOf(pCharacterMother))
					{
						return true;
					}
				}
			}

			return false;
		}

		public virtual bool isNephewNieceOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			// Checks each parent against the other character and against each of that character's
			// spouses, which covers aunts and uncles by marriage.
			if (hasFather())
			{
				if (father().isAnySiblingOf(pCharacter))
				{
					return true;
				}

				foreach (int iSpouseID in pCharacter.getSpouses())
				{
					if (father().isAnySiblingOf(game().character(iSpouseID)))
					{
						return true;
					}
				}
			}

			if (hasMother())
			{
				if (mother().isAnySiblingOf(pCharacter))
				{
					return true;
				}

				foreach (int iSpouseID in pCharacter.getSpouses())
				{
					if (mother().isAnySiblingOf(game().character(iSpouseID)))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Compares spouse parents by object reference against pCharacter. The result is true when
		/// this character is married to one of pCharacter's children.
		/// </summary>
		public virtual bool isChildInLawOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			foreach (int iSpouseID in getSpouses())
			{
				Character spouse = game().character(iSpouseID);
				if (spouse.father() == pCharacter)
				{
					return true;
				}

				if (spouse.mother() == pCharacter)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks both directions: this character's spouse is a full or half sibling of the other,
		/// or one of the other's spouses is a sibling of this character.
		/// </summary>
		public virtual bool isSiblingInLawOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			foreach (int iSpouseID in getSpouses())
			{
				Character spouse = game().character(iSpouseID);

				if (spouse.isSiblingOf(pCharacter) || spouse.isHalfSiblingOf(pCharacter))
				{
					return true;
				}
			}

			foreach (int iSpouseID in pCharacter.getSpouses())
			{
				Character spouse = game().character(iSpouseID);

				if (spouse.isSiblingOf(this) || spouse.isHalfSiblingOf(this))
				{
					return true;
				}
			}

			return false;
		}

		public virtual bool isStepchildOf(Character pCharacter)
		{
			if (pCharacter == null)
			{
				return false;
			}

			Character pFather = father();
			Character pMother = mother();

			// A step parent is a spouse of one parent who is not the other parent.
			if (pFather != null && pMother != pCharacter)
			{
				foreach (int iSpouseID in pFather.getSpouses())
				{
					if (iSpouseID == pCharacter.getID())
					{
						return true;
					}
				}
			}

			if (pMother != null && pFather != pCharacter)
			{
				foreach (int iSpouseID in pMother.getSpouses())
				{
					if (iSpouseID == pCharacter.getID())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The parent, grandparent and ancestor cases reuse the child tests with the arguments
		/// swapped. Each returned value is read from Globals configuration rather than fixed in
		/// code.
		/// </summary>
		public virtual RelativeType getCharacterRelation(Character pOfCharacter)
		{
			// Order sets priority when several relations hold at once. Spouse is tested before
			// blood ties, direct lines before siblings, and sibling-in-law before half-sibling, so
			// a half-sibling who is also a sibling-in-law reports as sibling-in-law.
			using (new UnityProfileScope("Character.getCharacterRelation", true))
			{
				if (this == pOfCharacter)
				{
					return infos().Globals.SELF_RELATIVE;
				}

				if (isSpouseOf(pOfCharacter))
				{
					return infos().Globals.SPOUSE_RELATIVE;
				}

				if (isChildOf(pOfCharacter))
				{
					return infos().Globals.CHILD_RELATIVE;
				}

				if (isGrandchildOf(pOfCharacter))
				{
					return infos().Globals.GRANDCHILD_RELATIVE;
				}

				if (isDescendantOf(pOfCharacter))
				{
					return infos().Globals.DESCENDANT_RELATIVE;
				}

				if (pOfCharacter.isChildOf(this))
				{
					return infos().Globals.PARENT_RELATIVE;
				}

				if (pOfCharacter.isGrandchildOf(this))
				{
					return infos().Globals.GRANDPARENT_RELATIVE;
				}

				if (pOfCharacter.isDescendantOf(this))
				{
					return infos().Globals.ANCESTOR_RELATIVE;
				}

				if (isSiblingOf(pOfCharacter))
				{
					return infos().Globals.SIBLING_RELATIVE;
				}

				if (isSiblingInLawOf(pOfCharacter))
				{
					return infos().Globals.SIBLING_IN_LAW_RELATIVE;
				}

				if (isHalfSiblingOf(pOfCharacter))
				{
					return infos().Globals.HALF_SIBLING_RELATIVE;
				}

				if (isCousinOf(pOfCharacter))
				{
					return infos().Globals.COUSIN_RELATIVE;
				}

				if (isNephewNieceOf(pOfCharacter))
				{
					return infos().Globals.NIECE_NEPHEW_RELATIVE;
				}

				if (pOfCharacter.isNephewNieceOf(this))
				{
					return infos().Globals.AUNT_UNCLE_RELATIVE;
				}

				if (isChildInLawOf(pOfCharacter))
				{
					return infos().Globals.CHILD_IN_LAW_RELATIVE;
				}

				if (pOfCharacter.isChildInLawOf(this))
				{
					return infos().Globals.PARENT_IN_LAW_RELATIVE;
				}

				if (isStepchildOf(pOfCharacter))
				{
					return infos().Globals.STEPCHILD_RELATIVE;
				}

				if (pOfCharacter.isStepchildOf(this))
				{
					return infos().Globals.STEPPARENT_RELATIVE;
				}

				return RelativeType.NONE;
			}
		}

		/// <summary>
		/// RelativeType.NONE is never looked up in infos().relative; it simply yields false.
		/// </summary>
		public virtual bool isCloseRelation(Character pCharacter)
		{
			RelativeType eRelation = getCharacterRelation(pCharacter);
			if (eRelation != RelativeType.NONE)
			{
				return infos().relative(eRelation).mbClose;
			}
			return false;
		}

		public virtual bool isLeaderChild()
		{
			if (hasPlayer())
			{
				Character pLeader = player().leader();

				if (pLeader != null)
				{
					return isChildOf(pLeader);
				}
			}

			return false;
		}

		public virtual bool isLeaderDescendant()
		{
			if (hasPlayer())
			{
				Character pLeader = player().leader();

				if (pLeader != null)
				{
					return isDescendantOf(pLeader);
				}
			}

			return false;
		}

		public virtual bool isLeaderOrDescendant()
		{
			return isLeader() || isLeaderDescendant();
		}

		public virtual bool isSpouseDescendant()
		{
			foreach (int iSpouseID in getSpouses())
			{
				if (game().character(iSpouseID).isLeaderDescendant())
				{
					return true;
				}
			}

			return false;
		}

		public virtual bool isSuccessor()
		{
			// The cached-list scope covers the succession lookup below, and membership is checked
			// by character ID.
			using (CollectionCache.GetListScoped<int>())
			{
				if (hasPlayer())
				{
					return player().getSuccession().Contains(getID());
				}
			}

			return false;
		}

		public virtual bool isSuccessorSpouse()
		{
			foreach (int iSpouseID in getSpouses())
			{
				Character spouse = game().character(iSpouseID);
				if (spouse.isSuccessor())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Despite the name, this is true when any member of the succession descends from this
		/// character, at any depth, not only a direct parent.
		/// </summary>
		public virtual bool isSuccessorParent()
		{
			if (hasPlayer())
			{
				foreach (int iCharacterID in player().getSuccession())
				{
					Character child = game().character(iCharacterID);
					if (child.isDescendantOf(this))
					{
						return true;
					}
				}
			}

			return false;
		}

		public virtual bool isForceInheritanceTreeInclude()
		{
			return false;
		}

		/// <summary>
		/// Excludes dead, child, leader, playerless, courtier and family-head characters, and those
		/// with blocking traits. Only when bNew is true are characters with the die-probability
		/// trait also excluded.
		/// </summary>
		public virtual bool canHeadReligion(bool bNew = true)
		{
			if (isDead())
			{
				return false;
			}

			if (!isAdult())
			{
				return false;
			}

			if (isLeader())
			{
				return false;
			}

			if (!hasPlayer())
			{
				return false;
			}

			if (isCourtier())
			{
				return false;
			}

			if (isFamilyHead())
			{
				return false;
			}

			if (hasTraitNoReligionHead())
			{
				return false;
			}

			if (hasTraitNoReligion())
			{
				return false;
			}

			if (bNew)
			{
				if (hasTraitDieProb())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Adds the religion match to the general checks, so a character can only be approved for
		/// the religion they follow.
		/// </summary>
		public virtual bool canHeadReligion(ReligionType eReligion, bool bNew = true)
		{
			if (!canHeadReligion(bNew))
			{
				return false;
			}

			if (getReligion() != eReligion)
			{
				return false;
			}

			return true;
		}

		public virtual bool isReligionHead()
		{
			return getHeadReligion() != ReligionType.NONE;
		}

		/// <summary>
		/// Linear scan over all religions; the first religion whose head ID equals this character's
		/// ID is returned, or NONE if there is none.
		/// </summary>
		public virtual ReligionType getHeadReligion()
		{
			for (ReligionType eLoopReligion = 0; eLoopReligion < infos().religionsNum(); eLoopReligion++)
			{
				if (game().getReligionHeadID(eLoopReligion) == getID())
				{
					return eLoopReligion;
				}
			}

			return ReligionType.NONE;
		}

		/// <summary>
		/// Mirrors canHeadReligion: a religion head is refused here, and canHeadReligion refuses a
		/// family head. The family must also be started for the owning player and match this
		/// character's family.
		/// </summary>
		public virtual bool canHeadFamily(FamilyType eFamily, bool bNew = true)
		{
			if (isDead())
			{
				return false;
			}

			if (!isAdult())
			{
				return false;
			}

			if (isLeader())
			{
				return false;
			}

			if (!hasPlayer())
			{
				return false;
			}

			if (!player().isFamilyStarted(eFamily))
			{
				return false;
			}

			if (getFamily() != eFamily)
			{
				return false;
			}

			if (isReligionHead())
			{
				return false;
			}

			if (hasTraitNoFamilyHead())
			{
				return false;
			}

			if (bNew)
			{
				if (hasTraitDieProb())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A religion head is never reported as a family head, even when the player's family-head
		/// ID for this family equals this character's ID.
		/// </summary>
		public virtual bool isFamilyHead()
		{
			if (!hasFamily())
			{
				return false;
			}

			if (!hasPlayer())
			{
				return false;
			}

			if (isReligionHead())
			{
				return false;
			}

			return (player().getFamilyHeadID(getFamily()) == getID());
		}

		/// <summary>
		/// Only royals in the window from TUTORS_AGE up to, but not including, ADULT_AGE qualify.
		/// </summary>
		public virtual bool canBeTutored()
		{
			if (isRoyal())
			{
				if (!isAdult() && getAge() >= infos().Globals.TUTORS_AGE)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Each birth-parent slot adds half of that parent's own score, and an unknown slot adds 50
		/// if this character's nation matches. No birth parents and a matching nation give 100. A
		/// father at 75 and an unknown mother with a different nation give 75/2 = 37, since integer
		/// division truncates.
		/// </summary>
		public virtual int getNationEthnicity(NationType eNation)
		{
			int iEthnicity = 0;

			Character pFather = birthFather();

			if (pFather != null)
			{
				iEthnicity += pFather.getNationEthnicity(eNation) / 2;
			}
			else if (getNation() == eNation)
			{
				iEthnicity += 50;
			}

			Character pMother = birthMother();

			if (pMother != null)
			{
				iEthnicity += pMother.getNationEthnicity(eNation) / 2;
			}
			else if (getNation() == eNation)
			{
				iEthnicity += 50;
			}

			return iEthnicity;
		}

		/// <summary>
		/// Unlike the nation version, the character's own tribe takes priority: a match adds 50 per
		/// slot (100 in total) whatever the parents are. Only on a mismatch do known birth parents
		/// add half of their recursive score. An unknown parent with no match adds 0.
		/// </summary>
		public virtual int getTribeEthnicity(TribeType eTribe)
		{
			int iEthnicity = 0;

			Character pFather = birthFather();

			if (getTribe() == eTribe)
			{
				iEthnicity += 50;
			}
			else if (pFather != null)
			{
				iEthnicity += pFather.getTribeEthnicity(eTribe) / 2;
			}

			Character pMother = birthMother();

			if (getTribe() == eTribe)
			{
				iEthnicity += 50;
			}
			else if (pMother != null)
			{
				iEthnicity += pMother.getTribeEthnicity(eTribe) / 2;
			}

			return iEthnicity;
		}

		//
		// GAME FUNCTION
		//
		public virtual Game game()
		{
			return mpGame;
		}
		protected virtual Infos infos()
		{
			return game().infos();
		}
		protected virtual HelpText HelpText
		{
			get
			{
				return game().HelpText;
			}
		}
		protected virtual Text.TextManager TextManager
		{
			get
			{
				return game().textManager();
			}
		}

		//
		// ID
		//
		public virtual int getID()
		{
			return miID;
		}

		//
		// XP
		//
		public virtual int getXP()
		{
			return mpCurrentData.miXP;
		}
		/// <summary>
		/// Writes only on change. updateLastData receives the value that is about to be replaced,
		/// so it must run before the assignment; the later setters follow the same pattern.
		/// </summary>
		public virtual void setXP(int iNewValue)
		{
			if (getXP() != iNewValue)
			{
				updateLastData(DirtyType.miXP, mpCurrentData.miXP, ref mpLastUpdateData.miXP);
				mpCurrentData.miXP = iNewValue;
			}
		}
		public virtual void changeXP(int iChange)
		{
			setXP(getXP() + iChange);
		}
		/// <summary>
		/// Non-positive amounts are ignored. After a gain, testUpgrade runs for player-owned
		/// characters, with its flag set to the opposite of the player's turn-processing state.
		/// </summary>
		public virtual void increaseXP(int iIncrease)
		{
			if (iIncrease > 0)
			{
				changeXP(iIncrease);

				if (hasPlayer())
				{
					testUpgrade(!player().isProcessingTurn());
				}
			}
		}

		//
		// LEVEL
		//
		public virtual int getLevel()
		{
			return mpCurrentData.miLevel;
		}
		public virtual void setLevel(int iNewValue)
		{
			if (getLevel() != iNewValue)
			{
				updateLastData(DirtyType.miLevel, mpCurrentData.miLevel, ref mpLastUpdateData.miLevel);
				mpCurrentData.miLevel = iNewValue;
			}
		}
		public virtual void incrementLevel()
		{
			setLevel(getLevel() + 1);
		}

		//
		// PARENT
		//
		public virtual int getFatherID()
		{
			return mpCurrentData.miFatherID;
		}
		/// <summary>
		/// -1 is the no-parent sentinel for every parent and birth-parent ID below.
		/// </summary>
		public virtual bool hasFather()
		{
			return getFatherID() != -1;
		}
		public virtual Character father()
		{
			if (hasFather())
			{
				return game().character(getFatherID());
			}
			return null;
		}
		public virtual void setFatherID(int iNewValue)
		{
			if (getFatherID() != iNewValue)
			{
				updateLastData(DirtyType.miFatherID, mpCurrentData.miFatherID, ref mpLastUpdateData.miFatherID);
				mpCurrentData.miFatherID = iNewValue;
			}
		}

		public virtual int getMotherID()
		{
			return mpCurrentData.miMotherID;
		}
		public virtual bool hasMother()
		{
			return getMotherID() != -1;
		}
		public virtual Character mother()
		{
			if (hasMother())
			{
				return game().character(getMotherID());
			}
			return null;
		}
		public virtual void setMotherID(int iNewValue)
		{
			if (getMotherID() != iNewValue)
			{
				updateLastData(DirtyType.miMotherID, mpCurrentData.miMotherID, ref mpLastUpdateData.miMotherID);
				mpCurrentData.miMotherID = iNewValue;
			}
		}

		//
		// BIRTH PARENT
		//
		public virtual int getBirthFatherID()
		{
			return mpCurrentData.miBirthFatherID;
		}
		public virtual bool hasBirthFather()
		{
			return getBirthFatherID() != -1;
		}
		public virtual Character birthFather()
		{
			if (hasBirthFather())
			{
				return game().character(getBirthFatherID());
			}
			return null;
		}
		public virtual void setBirthFatherID(int iNewValue)
		{
			if (getBirthFatherID() != iNewValue)
			{
				updateLastData(DirtyType.miBirthFatherID, mpCurrentData.miBirthFatherID, ref mpLastUpdateData.miBirthFatherID);
				mpCurrentData.miBirthFatherID = iNewValue;
			}
		}

		public virtual int getBirthMotherID()
		{
			return mpCurrentData.miBirthMotherID;
		}
		public virtual bool hasBirthMother()
		{
			return getBirthMotherID() != -1;
		}
		public virtual Character birthMother()
		{
			if (hasBirthMother())
			{
				return game().character(getBirthMotherID());
			}
			return null;
		}
		public virtual void setBirthMotherID(int iNewValue)
		{
			if (getBirthMotherID() != iNewValue)
			{
				updateLastData(DirtyType.miBirthMotherID, mpCurrentData.miBirthMotherID, ref mpLastUpdateData.miBirthMotherID);
				mpCurrentData.miBirthMotherID = iNewValue;
			}
		}

		//
		// UNIT GENERAL
		//
		public virtual int getUnitGeneralID()
		{
			return mpCurrentData.miUnitGeneralID;
		}
		/// <summary>
		/// Unlike the governor and agent tests, this checks whether the unit lookup returns a
		/// non-null value, not whether the ID is -1.
		/// </summary>
		public virtual bool isUnitGeneral()
		{
			return unitGeneral() != null;
		}
		public virtual Unit unitGeneral()
		{
			return game().unit(getUnitGeneralID());
		}
		/// <summary>
		/// Changing the general post recomputes player, family and leader opinions and marks the
		/// owner's goals dirty, since these can depend on held positions.
		/// </summary>
		public virtual void setUnitGeneralID(int iNewValue)
		{
			if (getUnitGeneralID() != iNewValue)
			{
				updateLastData(DirtyType.miUnitGeneralID, mpCurrentData.miUnitGeneralID, ref mpLastUpdateData.miUnitGeneralID);
				mpCurrentData.miUnitGeneralID = iNewValue;

				updateOpinionPlayer();
				updateFamilyOpinion();
				game().updateLeaderOpinionAll();
				if (hasPlayer())
				{
					player().markDirtyGoals();
				}
			}
		}
		//
		// CITY GOVERNOR
		//
		public virtual int getCityGovernorID()
		{
			return mpCurrentData.miCityGovernorID;
		}
		public virtual bool isCityGovernor()
		{
			return getCityGovernorID() != -1;
		}
		public virtual City cityGovernor()
		{
			if (isCityGovernor())
			{
				return game().city(getCityGovernorID());
			}
			return null;
		}
		public virtual void setCityGovernorID(int iNewValue)
		{
			if (getCityGovernorID() != iNewValue)
			{
				// resetEffects(-1) runs while the old governor ID is still stored and
				// resetEffects(1) after the new one is stored. Reversing or dropping either call
				// would apply effects against the wrong city.
				resetEffects(-1);
				updateLastData(DirtyType.miCityGovernorID, mpCurrentData.miCityGovernorID, ref mpLastUpdateData.miCityGovernorID);
				mpCurrentData.miCityGovernorID = iNewValue;
				resetEffects(1);

				updateOpinionPlayer();
				updateFamilyOpinion();
				game().updateLeaderOpinionAll();
				if (hasPlayer())
				{
					player().markDirtyGoals();
				}
			}
		}

		//
		// CITY AGENT
		//
		public virtual int getCityAgentID()
		{
			return mpCurrentData.miCityAgentID;
		}
		public virtual bool isCityAgent()
		{
			return getCityAgentID() != -1;
		}
		public virtual City cityAgent()
		{
			if (isCityAgent())
			{
				return game().city(getCityAgentID());
			}
			return null;
		}
		public virtual void setCityAgentID(int iNewValue)
		{
			if (getCityAgentID() != iNewValue)
			{
				updateLastData(DirtyType.miCityAgentID, mpCurrentData.miCityAgentID, ref mpLastUpdateData.miCityAgentID);
				mpCurrentData.miCityAgentID = iNewValue;
			}
		}
		/// <summary>
		/// Delegates to the city's clearAgentCharacter for this character's player; this method
		/// does not write the agent ID itself.
		/// </summary>
		public virtual void leaveCityAgent()
		{
			if (isCityAgent())
			{
				cityAgent().clearAgentCharacter(getPlayer());
			}
		}

		public virtual int getBirthTurn()
		{
			return mpCurrentData.miBirthTurn;
		}

		//
		// DEATH
		//
		public virtual int getDeathTurn()
		{
			return mpCurrentData.miDeathTurn;
		}
		public virtual bool isDead()
		{
			return getDeathTurn() != -1;
		}
		public virtual bool isAlive()
		{
			return !isDead();
		}
		/// <summary>
		/// Dead characters' ages are frozen at the death turn; the elapsed turns are converted by
		/// game().turnsToYears.
		/// </summary>
		public virtual int getAge()
		{
			int iTurn = (isDead()) ? getDeathTurn() : game().getTurn();

			return game().turnsToYears(iTurn - getBirthTurn());
		}
		public virtual bool isAdult()
		{
			return (getAge() >= infos().Globals.ADULT_AGE);
		}
		/// <summary>
		/// Adulthood is tested on the character's own current age, while only the max-fertile limit
		/// uses iAge and the given gender's table entry.
		/// </summary>
		public virtual bool isFertileAge(int iAge, GenderType eGender)
		{
			if (!isAdult())
			{
				return false;
			}

			if (iAge > infos().gender(eGender).miMaxFertile)
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Passing false for bTestInfertile skips the infertile flag but still requires adulthood
		/// and the absence of the no-birth trait.
		/// </summary>
		public virtual bool canHaveChildren(bool bTestInfertile = true)
		{
			if (bTestInfertile)
			{
				if (isInfertile())
				{
					return false;
				}
			}

			return isAdult() && !hasTraitNoBirth();
		}
		public virtual bool isFertileAge()
		{
			return isFertileAge(getAge(), getGender());
		}
		/// <summary>
		/// -1 means alive: isDead, isAlive and getAge all read this value.
		/// </summary>
		public virtual void setDeathTurn(int iNewValue)
		{
			if (getDeathTurn() != iNewValue)
			{
				updateLastData(DirtyType.miDeathTurn, mpCurrentData.miDeathTurn, ref mpLastUpdateData.miDeathTurn);
				mpCurrentData.miDeathTurn = iNewValue;
			}
		}
	}
}
