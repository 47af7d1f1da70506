// Character rules on a game made by the example host.
using System;
using Example;
using WelmeZa.GameCore;
using Xunit;

namespace Tests.CoreB
{
	/// <summary>
	/// Helpers that build games and characters; the class shares its name with the Tests.Core base
	/// class, so TileTests reaches this one as CoreB.CoreGame.
	/// </summary>
	public static class CoreGame
	{
		/// <summary>
		/// The example game, its data first changed by pData; texts go in as the host adds them.
		/// </summary>
		public static Game Create(Action<Infos> pData = null)
		{
			Infos pInfos = ExampleGame.MakeInfos();
			// pData edits the infos before the game is built from them, so its changes apply from
			// the first turn.
			pData?.Invoke(pInfos);
			return ExampleGame.Create(ExampleGame.MakeModSettings(pInfos));
		}

		public static TextType AddText(Game pGame, string zKey, string zText)
		{
			// The entry is added before Count is read, so the returned TextType is the new entry's
			// index: with 500 texts, the new one is 500.
			pGame.infos().maTexts.Add(new InfoBase { mzType = zKey });
			pGame.textManager().AddText(zKey, zText);
			return (TextType)(pGame.infos().maTexts.Count - 1);
		}

		/// <summary>
		/// Every team in turn ends its turn, as the players would, until the game turn moves on.
		/// </summary>
		public static void EndTurn(Game pGame)
		{
			// Repeats until the turn number changes, or gives up after 8 passes so that a stalled
			// game cannot loop forever.
			for (int iTurn = pGame.getTurn(), i = 0; pGame.getTurn() == iTurn && i < 8; i++)
			{
				for (PlayerType ePlayer = 0; ePlayer < pGame.getNumPlayers(); ePlayer++)
				{
					// Every player, human or not, is marked as having ended its turn.
					pGame.player(ePlayer).loadTurnEnded(true);
				}
				pGame.updateServer();
			}
		}

		public static Character Born(Game pGame, int iAge, Character pFather = null, Character pMother = null, GenderType eGender = 0)
		{
			// Creates a character of the given age and gender with no type, tribe or family.
			Character pChild = pGame.createCharacter(CharacterType.NONE, 0, TribeType.NONE, 0, FamilyType.NONE, eGender, iAge);
			foreach (Character pParent in new[] { pFather, pMother })
			{
				if (pParent != null)
				{
					// Each parent that is given records the child, so the family links run both
					// ways.
					pParent.loadChild(pChild.getID());
				}
			}
			// Missing parents are stored as -1.
			pChild.setFatherID(pFather?.getID() ?? -1);
			pChild.setMotherID(pMother?.getID() ?? -1);
			// Royalty is worked out after both parent ids are set; the tests show a leader's
			// descendants becoming royal.
			pChild.updateRoyal();
			return pChild;
		}
	}

	public class CharacterTests
	{
		[Fact]
		public void LeaderDeathPassesThroneDownTheSuccession()
		{
			Game pGame = CoreGame.Create();
			Player pPlayer = pGame.player(0);
			Character pFounder = pPlayer.leader();
			Character pElder = CoreGame.Born(pGame, 40);
			Character pSon = CoreGame.Born(pGame, 12, pFounder);
			Character pDaughter = CoreGame.Born(pGame, 15, pFounder, null, (GenderType)1);
			// Rebuilds the succession after the births so that it includes the three new
			// characters.
			pPlayer.updateSuccession();

			Assert.True(pFounder.isLeader() && pFounder.isRoyal() && pPlayer.founder() == pFounder);
			// The leader's children come first, oldest first, then the rest of the court.
			Assert.Equal(new[] { pDaughter.getID(), pSon.getID(), pElder.getID() }, pPlayer.getSuccession());
			// The daughter, first in line, is heir, the son is a successor, and the elder is not
			// royal.
			Assert.True(pDaughter.isHeir() && pSon.isSuccessor() && !pElder.isRoyal());

			pFounder.makeDead();

			// The dead founder loses the throne but remains marked as a former leader.
			Assert.True(pFounder.isDead() && !pFounder.isLeader() && pFounder.wasLeader());
			Assert.Same(pDaughter, pPlayer.leader());
			// The new leader's reign starts in the current turn.
			Assert.Equal(pGame.getTurn(), pDaughter.getLeaderTurn());
			// The son is no child of the new leader: age orders the line now.
			Assert.Equal(new[] { pElder.getID(), pSon.getID() }, pPlayer.getSuccession());
			// A dead character is no longer eligible to lead.
			Assert.False(pFounder.isLeaderEligible(0));
			// The death goes into the turn summary under its text key.
			Assert.Contains(pPlayer.getTurnSummary(), z => z.Contains("TEXT_CHARACTER_HAS_DIED"));

			// A second death does nothing; the new leader's death passes on again, and the new
			// leader's son becomes royal.
			Character pElderSon = CoreGame.Born(pGame, 5, pElder);
			// The founder is already dead, so this call changes nothing.
			pFounder.makeDead();
			pDaughter.makeDead(false, true);
			// The daughter's death passes the throne to the elder, who heads the line.
			Assert.Same(pElder, pPlayer.leader());
			// The elder is now leader, so his son becomes royal.
			Assert.True(pElderSon.isRoyal());
		}

		[Fact]
		public void RelationsFollowTheFamilyTree()
		{
			Game pGame = CoreGame.Create();
			Character pFounder = pGame.player(0).leader();
			Character pWife = CoreGame.Born(pGame, 28, null, null, (GenderType)1);
			Character pOther = CoreGame.Born(pGame, 28, null, null, (GenderType)1);
			Character pSon = CoreGame.Born(pGame, 10, pFounder, pWife);
			Character pDaughter = CoreGame.Born(pGame, 8, pFounder, pWife, (GenderType)1);
			Character pHalf = CoreGame.Born(pGame, 6, pFounder, pOther);
			Character pGrandson = CoreGame.Born(pGame, 1, pSon);
			// A daughter of the founder's daughter, which makes her a cousin of the grandson.
			Character pNiece = CoreGame.Born(pGame, 1, null, pDaughter, (GenderType)1);

			Assert.True(pSon.isChildOf(pFounder) && pGrandson.isGrandchildOf(pFounder) && pGrandson.isDescendantOf(pFounder));
			// A grandchild is 2 levels below the grandparent.
			Assert.Equal(2, pGrandson.getAncestorLevel(pFounder));
			Assert.False(pFounder.isDescendantOf(pSon));
			// The founder has descendants 2 generations down; the son has children but no
			// grandchildren, and the grandson has no children.
			Assert.True(pFounder.hasDescendants(2) && !pSon.hasDescendants(2) && !pGrandson.hasDescendants());
			// Full siblings share both parents; nobody is their own sibling, and a half-sibling is
			// not a full sibling.
			Assert.True(pSon.isSiblingOf(pDaughter) && !pSon.isSiblingOf(pSon) && !pSon.isSiblingOf(pHalf));
			Assert.True(pSon.isHalfSiblingOf(pHalf) && !pSon.isHalfSiblingOf(pDaughter));
			// The grandson and the niece have parents who are siblings; the half-brother is of the
			// grandson's parent's generation, not his own.
			Assert.True(pGrandson.isCousinOf(pNiece) && !pGrandson.isCousinOf(pHalf));
			// Descendants of the leader are royal, the leader's wife is royal only by marriage.
			Assert.True(pGrandson.isRoyal() && pHalf.isLeaderChild() && !pWife.isRoyal());
			pWife.loadSpouse(pFounder.getID());
			// With the spouse link loaded, the wife counts as the leader's spouse for the royal
			// test.
			Assert.True(pWife.isLeaderSpouse() && pWife.royalTestSpouse(pGame.player(0)));
		}

		[Fact]
		public void XPRaisesLevelsAndAgeRulesAdulthoodAndFertility()
		{
			Game pGame = CoreGame.Create(pInfos =>
			{
				// With these thresholds, 35 XP is at least 30 but under 60, which gives level 3.
				pInfos.Globals.LEVEL_XP = new[] { 0, 0, 10, 30, 60 };
				pInfos.Globals.ADULT_AGE = 16;
				pInfos.maGenders[1].miMaxFertile = 45;
				// Two years pass each turn, so one turn adds 2 to a living character's age.
				pInfos.maTurnScales[0].miYearsPerTurn = 2;
			});
			Character pFounder = pGame.player(0).leader();

			pFounder.increaseXP(35);
			Assert.Equal(35, pFounder.getXP());
			Assert.Equal(3, pFounder.getLevel());
			// The negative amount changes nothing, and the XP stays at 35.
			pFounder.increaseXP(-20);
			Assert.Equal(35, pFounder.getXP());
			pFounder.increaseXP(25);
			// 35 + 25 = 60 reaches the last threshold, level 4.
			Assert.Equal(4, pFounder.getLevel());

			Character pChild = CoreGame.Born(pGame, 10, pFounder);
			Character pMother = CoreGame.Born(pGame, 40, null, null, (GenderType)1);
			Character pOld = CoreGame.Born(pGame, 50, null, null, (GenderType)1);
			// The starting leader's age comes from FOUNDER_AGE.
			Assert.Equal(pGame.infos().Globals.FOUNDER_AGE, pFounder.getAge());
			Assert.Equal(10, pChild.getAge());
			// At 10 the child is under ADULT_AGE 16, so it is not adult and cannot have children.
			Assert.True(!pChild.isAdult() && !pChild.canHaveChildren() && !pChild.isFertileAge());
			// At 40 the mother is within miMaxFertile 45 for her gender; at 50 the other woman is
			// not.
			Assert.True(pMother.isFertileAge() && !pOld.isFertileAge());
			pMother.makeInfertile();
			// Once made infertile, she cannot have children, but passing false gives true.
			Assert.True(!pMother.canHaveChildren() && pMother.canHaveChildren(false));

			// The dead stop ageing.
			pMother.makeDead(false, true);
			// One turn goes by, so the living child ages from 10 to 12 while the dead mother stays
			// at 40.
			CoreGame.EndTurn(pGame);
			Assert.Equal(1, pGame.getTurn());
			Assert.Equal(12, pChild.getAge());
			Assert.Equal(40, pMother.getAge());
		}

		[Fact]
		public void NamesNicknamesAndTitles()
		{
			TraitType eBrave = 0;
			Game pGame = CoreGame.Create(pInfos =>
			{
				pInfos.maTraits.Add(new InfoTrait { mzType = "TRAIT_BRAVE" });
				pInfos.Globals.ADULT_AGE = 16;
			});
			Infos pInfos = pGame.infos();
			// Name type 0 points at the text "Arn", added to the game's text manager.
			pInfos.maNames.Add(new InfoName { mzType = "NAME_ARN", mName = CoreGame.AddText(pGame, "TEXT_NAME_ARN", "Arn") });
			pInfos.maTraits[0].meNickname = CoreGame.AddText(pGame, "TEXT_NICK_BRAVE", "the Brave");
			// Format texts the name assembly needs: first name with suffix, cognomen, and a plain
			// joining of two parts.
			CoreGame.AddText(pGame, "TEXT_CHARACTER_NAME_WITH_SUFFIX", "{0} {1}");
			CoreGame.AddText(pGame, "TEXT_CHARACTER_HAS_COGNOMEN", "{0} {1}");
			CoreGame.AddText(pGame, "TEXT_HELPTEXT_CONCAT_TWO", "{0}{1}");

			Character pFounder = pGame.player(0).leader();
			Character pSon = CoreGame.Born(pGame, 10, pFounder);
			pFounder.setNameType(0);
			pSon.setNameType(0);
			Assert.Equal("Arn", pFounder.getFirstName());
			pSon.setCustomName("Bo");
			Assert.Equal("Bo", pSon.getFirstName());
			// An empty custom name falls back to the name type, "Arn".
			pSon.setCustomName("");
			Assert.Equal("Arn", pSon.getFirstName());

			pFounder.setSuffix(3);
			pFounder.addTrait(eBrave);
			// The founder has the brave trait, so he gets that trait's nickname.
			pFounder.assignNickname();
			Assert.Equal("the Brave", pFounder.getNickname());
			// Suffix 3 shows as "III", between the first name and the nickname.
			Assert.Equal("Arn III the Brave", pGame.textManager().TEXT(new Ixretec.SystemCore.StringBuilder(), pFounder.getNameVariable(null, false, true, bLinks: false)).ToString());
			// A living namesake already bears it, so the son cannot; a text key loads as its text.
			pSon.addTrait(eBrave);
			pSon.assignNickname();
			Assert.False(pSon.hasNickname());
			// Loading by text key sets the nickname to that key's text.
			pSon.loadNickname("TEXT_NICK_BRAVE");
			Assert.Equal("the Brave", pSon.getNickname());

			pFounder.setTitle(0);
			Assert.True(pFounder.hasTitle());
		}

		[Fact]
		public void AbdicationAndRoyalty()
		{
			Game pGame = CoreGame.Create(pInfos => pInfos.maTraits.Add(new InfoTrait { mzType = "TRAIT_ABDICATED" }));
			// The new trait, at index 0, serves as the abdication trait.
			pGame.infos().Globals.ABDICATED_TRAIT = 0;
			Player pPlayer = pGame.player(0);
			Character pFounder = pPlayer.leader();
			Character pSon = CoreGame.Born(pGame, 20, pFounder);

			pFounder.abdicateStart();
			// Abdicating adds the trait, records the turn and removes the leadership.
			Assert.True(pFounder.isAbdicated() && pFounder.hasTrait(0) && pFounder.getAbdicateTurn() == pGame.getTurn());
			Assert.False(pFounder.isLeader());
			pFounder.abdicateEnd();
			// Ending the abdication removes the trait and restores the leadership.
			Assert.True(!pFounder.isAbdicated() && !pFounder.hasTrait(0) && pFounder.isLeader());

			// Royalty follows the owner: a royal son given to another player is not royal there.
			Assert.True(pSon.isRoyal());
			pSon.setPlayer((PlayerType)1);
			// Moved to player 1, the son is not royal there, although he descends from player 0's
			// leader.
			Assert.False(pSon.isRoyal());
			Assert.DoesNotContain(pSon.getID(), pPlayer.getSuccession());
			// The move takes him out of player 0's succession and puts him in player 1's.
			Assert.Contains(pSon.getID(), pGame.player((PlayerType)1).getSuccession());
		}
	}
}
