/*
 * Builds the data behind the reminders panel and the per-city info rows by writing keys into UI
 * attribute tags. updateRemindersPanel scans the active player's cities, council seats, succession
 * line, family and world-religion heads and leader. For each one that has an open action, it
 * writes a sub-tag under that reminder category's tag and keeps a running count per category; the
 * totals are written at the end. fillCharacterReminderData is the shared writer for the
 * character-based categories. updateCityInfo fills one city's tag, and the private comparers order
 * city IDs by a single city property each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI: TextHelper, IUIEventListener
	{
		/// <summary>
		/// The integer value of each member is both the index of that category's
		/// "NotificationLog-Category" tag and its slot in the counter list. NUM_OF_TYPES is the
		/// count sentinel that sizes that list and bounds its loops. Each category title is looked
		/// up as "TEXT_UI_REMINDER_CATEGORY_" followed by the member's cached string, so a new
		/// member needs a matching text entry.
		/// </summary>
		public enum ReminderType
		{
			CITY_GOVERNOR,
			CHOOSE_AGENT,
			AGENT_MISSION,
			CHOOSE_COUNCIL,
			COUNCIL_MISSION,
			TUTOR,
			FAMILY_RELIGION_HEAD,
			LEADER,

			NUM_OF_TYPES
		};

		protected virtual void updateRemindersPanel()
		{
			// When this global is 1 the method returns before touching any tag, so the panel keeps
			// whatever values were last written.
			if (Infos.Globals.UI_REMINDERS_OFF == 1)
			{
				return;
			}

			using (new UnityProfileScope("ClientUI.updateRemindersPanel"))
			{
				Player player = mManager.activePlayer();
				PlayerType eActivePlayer = player.getPlayer();
				int iNumReminders = 0;

				using (var remindersScope = CollectionCache.GetListScoped<int>())
				{
					// There is one counter per category, all starting at zero. Each counter is
					// both the index of the next sub-tag to write and the final count. For
					// example, two own cities lacking governors write "-Reminder" sub-tags 0 and
					// 1, and the counter ends at 2.
					var reminders = new List<int>((int)ReminderType.NUM_OF_TYPES);
					for (ReminderType eReminderType = ReminderType.CITY_GOVERNOR; eReminderType < ReminderType.NUM_OF_TYPES; eReminderType++)
					{
						reminders.Add(0);
					}

					// check cities
					foreach (var city in Game.getCities())
					{
						// A city marked ignored is skipped for both the governor check and the
						// agent check.
						if (player.isCityIgnoreReminder(city.getID()))
						{
							continue;
						}

						// Own cities can only raise a governor reminder; foreign cities where the
						// player is the agent player can only raise agent reminders.
						if (city.getPlayer() == eActivePlayer)
						{
							if (!city.hasGovernor() && city.canMakeGovernor(null, true, true, true))
							{
								// The sub-tag index is the current count, so the increment below
								// must come after all keys are written.
								UIAttributeTag data = ui.GetUIAttributeTag("NotificationLog-Category", (int)ReminderType.CITY_GOVERNOR).GetSubTag("-Reminder", reminders[(int)ReminderType.CITY_GOVERNOR]);
								using (TextBuilder textBuilder = TextBuilder.GetTextBuilder(TextManager))
								{
									HelpText.buildChooseGovernorHelp(textBuilder, city, mManager, false, true);
									data.SetKey("Label", textBuilder.StringBuilder);
								}
								// The widget data records the reminder item type plus the city ID
								// so the entry identifies which city it refers to.
								using (var widgetData = new WidgetDataScope(StringCache.ToStringCached(ItemType.REMINDERS), StringCache.ToStringCached(ItemType.CHOOSE_GOVERNOR), StringCache.ToStringCached(city.getID())))
								{
									data.SetKey("Type", widgetData.Type);
									data.SetKey("Data", widgetData.DataList);
								}
								reminders[(int)ReminderType.CITY_GOVERNOR]++;
							}
						}
						else if (city.isAgentPlayer(eActivePlayer))
						{
							if (city.hasAgentCharacter(eActivePlayer))
							{
								Character agentCharacter = city.agentCharacter(eActivePlayer);
								// This skips only the current city; the loop moves on to the next
								// one.
								if (player.isCharacterIgnoreReminder(agentCharacter.getID()))
								{
									continue;
								}
								// An agent already on any mission needs no reminder.
								if (!player.hasCharacterMissionAny(agentCharacter))
								{
									fillCharacterReminderData("TEXT_CHARACTER_MISSIONS_AVAILABLE", agentCharacter, ReminderType.AGENT_MISSION, reminders[(int)ReminderType.AGENT_MISSION]);
									reminders[(int)ReminderType.AGENT_MISSION]++;
								}
							}
							else
							{
								// There is no agent in this city yet, so the reminder is for
								// appointing one, if the player is allowed to.
								if (city.canMakeAgentCharacter(null, player, true, true))
								{
									UIAttributeTag data = ui.GetUIAttributeTag("NotificationLog-Category", (int)ReminderType.CHOOSE_AGENT).GetSubTag("-Reminder", reminders[(int)ReminderType.CHOOSE_AGENT]);
									using (TextBuilder textBuilder = TextBuilder.GetTextBuilder(TextManager))
									{
										HelpText.buildChooseAgentHelp(textBuilder, city, mManager, false, true);
										data.SetKey("Label", textBuilder.StringBuilder);
									}
									using (var widgetData = new WidgetDataScope(StringCache.ToStringCached(ItemType.REMINDERS), StringCache.ToStringCached(ItemType.CHOOSE_AGENT), StringCache.ToStringCached(city.getID())))
									{
										data.SetKey("Type", widgetData.Type);
										data.SetKey("Data", widgetData.DataList);
									}
									reminders[(int)ReminderType.CHOOSE_AGENT]++;
								}
							}
						}
					}

					// check councils
					for (CouncilType eCouncil = 0; eCouncil < Infos.councilsNum(); eCouncil++)
					{
						// Ignored council seats raise neither a choose reminder nor a mission
						// reminder.
						if (player.isCouncilIgnoreReminder(eCouncil))
						{
							continue;
						}

						var councilCharacter = player.councilCharacter(eCouncil);
						// An empty seat gives a CHOOSE_COUNCIL reminder. A filled seat whose
						// holder has no mission gives a COUNCIL_MISSION reminder instead.
						if (councilCharacter == null)
						{
							if (player.canMakeCouncil(eCouncil))
							{
								UIAttributeTag data = ui.GetUIAttributeTag("NotificationLog-Category", (int)ReminderType.CHOOSE_COUNCIL).GetSubTag("-Reminder", reminders[(int)ReminderType.CHOOSE_COUNCIL]);
								using (TextBuilder textBuilder = TextBuilder.GetTextBuilder(TextManager))
								{
									using (var charactersListScoped = CollectionCache.GetListScoped<int>())
									{
										var charactersList = charactersListScoped.Value;
										player.buildCouncilList(eCouncil, charactersList);
										// Both flags start true and are only ever cleared, so an
										// empty candidate list keeps both true. bFemale is cleared
										// by a male candidate. bAllJobs is cleared by the first
										// candidate who is not a job and is not the current
										// councilor, and that candidate also ends the scan.
										bool bFemale = true;
										bool bAllJobs = true;
										foreach (int eCharacter in charactersList)
										{
											Character character = Game.character(eCharacter);
											if (character.isMale())
											{
												bFemale = false;
											}
											if (eCharacter != player.getCouncilCharacter(eCouncil)) // the current councilor is fine
												if (!character.isJob())
												{
													bAllJobs = false;
													break;
												}
										}

										// When bFemale is still set, the council link is built
										// with the female gender from globals; otherwise it is
										// built with GenderType.NONE.
										textBuilder.AddTEXT("TEXT_HELPTEXT_CHOOSE_COUNCIL", HelpText.buildCouncilLinkVariable(eCouncil, null, true, bFemale ? Infos.Globals.FEMALE_GENDER : GenderType.NONE));
										textBuilder.AddTEXT(bAllJobs ? "TEXT_HELPTEXT_WIDGET_CANDIDATES_JOBS" : "TEXT_HELPTEXT_WIDGET_CANDIDATES");
									}
									data.SetKey("Label", textBuilder.StringBuilder);
								}

								using (var widgetData = new WidgetDataScope(StringCache.ToStringCached(ItemType.REMINDERS), StringCache.ToStringCached(ItemType.CHOOSE_COUNCIL), StringCache.ToStringCached(eCouncil)))
								{
									data.SetKey("Type", widgetData.Type);
									data.SetKey("Data", widgetData.DataList);
								}
								reminders[(int)ReminderType.CHOOSE_COUNCIL]++;
							}
						}
						else if (!player.hasCharacterMissionAny(councilCharacter))
						{
							// A council holder marked ignored is skipped even though the seat's
							// own ignore flag was clear.
							if (player.isCharacterIgnoreReminder(councilCharacter.getID()))
							{
								continue;
							}
							fillCharacterReminderData("TEXT_CHARACTER_MISSIONS_AVAILABLE", councilCharacter, ReminderType.COUNCIL_MISSION, reminders[(int)ReminderType.COUNCIL_MISSION]);
							reminders[(int)ReminderType.COUNCIL_MISSION]++;
						}
					}

					// check characters
					foreach (int eCharacter in player.getSuccession())
					{
						// Only characters in the succession list are considered for tutor
						// reminders.
						if (player.isCharacterIgnoreReminder(eCharacter))
						{
							continue;
						}

						Character character = Game.character(eCharacter);
						if (character.canBeTutored())
						{
							// check if this character can be tutored (by self or someone else in my court)
							bool bCanBeTutored = false;
							// The leader is tried first with the scholar tutor mission, unless the
							// character is already that mission's target.
							if (!player.isCharacterMissionTarget(Infos.Globals.SCHOLAR_TUTOR_MISSION, StringCache.ToStringCached(eCharacter))) // not already been tutored by anyone else
							{
								bCanBeTutored |= player.canStartMission(Infos.Globals.SCHOLAR_TUTOR_MISSION, player.leader(), StringCache.ToStringCached(eCharacter), true, false, false);
							}
							// Active courtiers are only scanned with the plain tutor mission if
							// the leader could not tutor and no tutor mission already targets this
							// character. The scan stops at the first courtier who can start it.
							if (!bCanBeTutored && !player.isCharacterMissionTarget(Infos.Globals.TUTOR_MISSION, StringCache.ToStringCached(eCharacter))) // not already been tutored by anyone else
							{
								using (var activeCharactersScoped = CollectionCache.GetListScoped<int>())
								{
									var activeCharacters = activeCharactersScoped.Value;
									player.getActiveCharacters(activeCharacters);
									foreach (int lCharacter in activeCharacters)
									{
										Character pCourtier = Game.character(lCharacter);
										if (pCourtier.isCourtier())
										{
											if (player.canStartMission(Infos.Globals.TUTOR_MISSION, pCourtier, StringCache.ToStringCached(eCharacter), true, false, false))
											{
												bCanBeTutored = true;
												break;
											}
										}
									}
								}
							}
							// A character gets at most one TUTOR reminder, however many tutors
							// qualify.
							if (bCanBeTutored)
							{
								fillCharacterReminderData("TEXT_CHARACTER_TUTOR_AVAILABLE", character, ReminderType.TUTOR, reminders[(int)ReminderType.TUTOR]);
								reminders[(int)ReminderType.TUTOR]++;
							}
						}
					}

					// check family/religion heads
					for (FamilyType eFamily = 0; eFamily < Infos.familiesNum(); eFamily++)
					{
						// Only families the player has started are checked; a started family
						// without a head is skipped.
						if (player.isFamilyStarted(eFamily))
						{
							Character pFamilyHead = player.familyHead(eFamily);
							if (pFamilyHead != null && !player.hasCharacterMissionAny(pFamilyHead))
							{
								if (player.isCharacterIgnoreReminder(pFamilyHead.getID()))
								{
									continue;
								}

								InfoMission mission = Infos.mission(Infos.Globals.FAMILY_INTERCESSION_MISSION);
								// The head must pass both the intercession mission's subject check
								// and its enabled check.
								if (player.isValidSubjectCharacter(mission.meSubjectCharacter, pFamilyHead) && player.isValidSubjectCharacter(mission.meSubjectCharacterEnabled, pFamilyHead))
								{
									// found family head who can do an intercession
									fillCharacterReminderData("TEXT_CHARACTER_MISSIONS_AVAILABLE_HEAD", pFamilyHead, ReminderType.FAMILY_RELIGION_HEAD, reminders[(int)ReminderType.FAMILY_RELIGION_HEAD]);
									reminders[(int)ReminderType.FAMILY_RELIGION_HEAD]++;
								}
							}
						}
					}

					// Only world religions that have been founded are checked, and their heads
					// share the FAMILY_RELIGION_HEAD category with family heads.
					for (ReligionType eReligion = 0; eReligion < Infos.religionsNum(); eReligion++)
					{
						if (Game.isReligionFounded(eReligion) && Game.isWorldReligion(eReligion))
						{
							Character pReligionHead = Game.religionHead(eReligion);
							if (pReligionHead != null && !player.hasCharacterMissionAny(pReligionHead))
							{
								if (player.isCharacterIgnoreReminder(pReligionHead.getID()))
								{
									continue;
								}

								// Intercession is tried first and conversion only as a fallback,
								// so each religion head adds at most one reminder.
								InfoMission mission = Infos.mission(Infos.Globals.RELIGION_INTERCESSION_MISSION);
								if (player.isValidSubjectCharacter(mission.meSubjectCharacter, pReligionHead) && player.isValidSubjectCharacter(mission.meSubjectCharacterEnabled, pReligionHead))
								{
									// found religion head who can do an intercession
									fillCharacterReminderData("TEXT_CHARACTER_MISSIONS_AVAILABLE_HEAD", pReligionHead, ReminderType.FAMILY_RELIGION_HEAD, reminders[(int)ReminderType.FAMILY_RELIGION_HEAD]);
									reminders[(int)ReminderType.FAMILY_RELIGION_HEAD]++;
								}
								else
								{
									mission = Infos.mission(Infos.Globals.CONVERT_RELIGION_MISSION);
									if (player.isValidSubjectCharacter(mission.meSubjectCharacter, pReligionHead) && player.isValidSubjectCharacter(mission.meSubjectCharacterEnabled, pReligionHead))
									{
										// found religion head who can do a conversion
										fillCharacterReminderData("TEXT_CHARACTER_MISSIONS_AVAILABLE_HEAD", pReligionHead, ReminderType.FAMILY_RELIGION_HEAD, reminders[(int)ReminderType.FAMILY_RELIGION_HEAD]);
										reminders[(int)ReminderType.FAMILY_RELIGION_HEAD]++;
									}
								}
							}
						}
					}

					// check leader
					Character pLeader = player.leader();
					// The leader is skipped if absent, ignored, or already on a mission.
					if (pLeader != null && !player.isCharacterIgnoreReminder(pLeader.getID()) && !player.hasCharacterMissionAny(pLeader))
					{
						// Missions are scanned in the order Infos.missions() returns them, and the
						// first one flagged for leader reminders that the leader qualifies for
						// stops the scan. The LEADER count is therefore at most 1.
						foreach (InfoMission missionInfo in Infos.missions())
						{
							if (missionInfo.mbRemindLeader)
							{
								if (player.isValidSubjectCharacter(missionInfo.meSubjectCharacter, pLeader))
								{
									// SubjectType.NONE means the mission has no extra enabled
									// condition, so only the subject check above has to pass.
									if (missionInfo.meSubjectCharacterEnabled == SubjectType.NONE || player.isValidSubjectCharacter(missionInfo.meSubjectCharacterEnabled, pLeader))
									{
										fillCharacterReminderData("TEXT_CHARACTER_MISSIONS_AVAILABLE_LEADER", pLeader, ReminderType.LEADER, reminders[(int)ReminderType.LEADER]);
										reminders[(int)ReminderType.LEADER]++;
										break;
									}
								}
							}
						}
					}

					// update the data	
					for (int iReminder = 0; iReminder < reminders.Count; iReminder++)
					{
						// The panel total is the sum of all category counts; with 2 governor, 1
						// tutor and 1 leader reminders it is 4.
						iNumReminders += reminders[iReminder];

						UIAttributeTag data = ui.GetUIAttributeTag("NotificationLog-Category", iReminder);
						// Reminder-Count records how many "-Reminder" sub-tags were written on
						// this pass for the category.
						data.SetInt("Reminder-Count", reminders[iReminder]);
						// The category title text receives the category's count as its variable.
						data.SetKey("Title", TEXT("TEXT_UI_REMINDER_CATEGORY_" + StringCache.ToStringCached((ReminderType)iReminder), (TextVariable)reminders[iReminder]));
					}

					UIAttributeTag reminderData = ui.GetUIAttributeTag("NotificationLog-Reminders");
					reminderData.SetInt("Count", iNumReminders);
				}
			}
		}

		/// <summary>
		/// Writes the label and widget data for one character reminder into sub-tag index of
		/// eReminder's category tag. Callers pass the category's current count as index and
		/// increment it afterwards.
		/// </summary>
		protected virtual void fillCharacterReminderData(string textType, Character pCharacter, ReminderType eReminder, int index)
		{
			UIAttributeTag data = ui.GetUIAttributeTag("NotificationLog-Category", (int)eReminder).GetSubTag("-Reminder", index);

			bool bNamed = false;
			// A character is shown by name if they are a council member who is also the leader,
			// spouse or heir, a successor's spouse, a living former leader's spouse, or a former
			// leader.
			if ((pCharacter.isCouncil() && pCharacter.isLeaderOrSpouseOrHeir()) ||
				pCharacter.isSuccessorSpouse() ||
				(pCharacter.isAlive() && pCharacter.wasLeaderSpouse()) ||
				pCharacter.wasLeader())
			{
				bNamed = true;
			}
			TextVariable characterText = HelpText.buildCharacterLinkVariable(pCharacter, mManager.activePlayer(), true, null, bNamed, false, false, true, true);
			// Religion headship is checked before family headship, so a character heading both
			// gets the religion link as the second text variable. Characters heading neither get
			// only the character link.
			if (pCharacter.isReligionHead())
			{
				data.SetKey("Label", TEXT(textType, characterText, HelpText.buildReligionLinkVariable(pCharacter.getHeadReligion(), Game, mManager.activePlayer())));
			}
			else if (pCharacter.isFamilyHead())
			{
				data.SetKey("Label", TEXT(textType, characterText, HelpText.buildFamilyLinkVariable(pCharacter.getFamily(), Game)));
			}
			else
			{
				data.SetKey("Label", TEXT(textType, characterText));
			}

			// The widget data identifies the character by ID under the reminders item type.
			using (var widgetData = new WidgetDataScope(StringCache.ToStringCached(ItemType.REMINDERS), StringCache.ToStringCached(ItemType.CHARACTER), StringCache.ToStringCached(pCharacter.getID())))
			{
				data.SetKey("Type", widgetData.Type);
				data.SetKey("Data", widgetData.DataList);
			}
		}

		// sort comparers
		private int CompareFamily(int cityID, int otherCityID)
		{
			// Cities are ordered by family enum value. Equal families compare as 0, with no
			// tiebreak on ID.
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			return (int)city.getFamily() - (int)other.getFamily();
		}

		/// <summary>
		/// This returns the difference of the two current yields of eYield; ties give 0.
		/// </summary>
		private int CompareYieldProduction(int cityID, int otherCityID, YieldType eYield)
		{
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			return city.calculateCurrentYield(eYield) -
				other.calculateCurrentYield(eYield);
		}

		/// <summary>
		/// Discontent level is compared first. Equal levels fall back to discontent yield progress,
		/// so level 2 with progress 30 ranks above level 2 with progress 10.
		/// </summary>
		private int CompareDiscontentLevels(int cityID, int otherCityID)
		{
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			if (city.getDiscontentLevel() == other.getDiscontentLevel())
				return city.getYieldProgress(Infos.Globals.DISCONTENT_YIELD) -
					other.getYieldProgress(Infos.Globals.DISCONTENT_YIELD);
			else
				return city.getDiscontentLevel() - other.getDiscontentLevel();
		}

		/// <summary>
		/// Culture level is compared first, and equal levels fall back to culture yield progress.
		/// </summary>
		private int CompareCultureLevels(int cityID, int otherCityID)
		{
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			if (city.getCulture() == other.getCulture())
				return city.getYieldProgress(Infos.Globals.CULTURE_YIELD) -
					other.getYieldProgress(Infos.Globals.CULTURE_YIELD);
			else
				return (int)city.getCulture() - (int)other.getCulture();
		}

		/// <summary>
		/// A city with a build ranks above one without. After that the build category is compared,
		/// then the build's miType, where -1 stands for no current build, then city ID. For
		/// example, two cities with the same category building types 3 and 5 return -2.
		/// </summary>
		private int CompareProduction(int cityID, int otherCityID)
		{
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			if (city.hasBuild() && !other.hasBuild())
				return 1;
			if (!city.hasBuild() && other.hasBuild())
				return -1;
			if (city.getCurrentBuildType() == other.getCurrentBuildType())
			{
				int iBuildType = -1;
				int iOtherBuildType = -1;
				if (city.getCurrentBuild() != null)
					iBuildType = city.getCurrentBuild().miType;
				if (other.getCurrentBuild() != null)
					iOtherBuildType = other.getCurrentBuild().miType;
				if (iBuildType == iOtherBuildType)
					return city.getID() - other.getID();
				else
					return iBuildType - iOtherBuildType;
			}
			else
			{
				return (int)city.getCurrentBuildType() -
				  (int)other.getCurrentBuildType();
			}
		}

		/// <summary>
		/// A city with a governor ranks above one without, and two governed cities are ordered by
		/// ID. When neither has a governor, the city that can take one ranks higher, with ID
		/// deciding ties.
		/// </summary>
		private int CompareGovernor(int cityID, int otherCityID)
		{
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			bool bHasGovernor = city.hasGovernor();
			bool bOtherHasGovernor = other.hasGovernor();
			if (bHasGovernor && !bOtherHasGovernor)
				return 1;
			else if (!bHasGovernor & bOtherHasGovernor)
				return -1;
			else if (bHasGovernor & bOtherHasGovernor)
				return cityID - otherCityID;
			else
			{
				bHasGovernor = city.canMakeGovernor(null, true, true, true);
				bOtherHasGovernor = other.canMakeGovernor(null, true, true, true);
				if (bHasGovernor && !bOtherHasGovernor)
					return 1;
				else if (!bHasGovernor & bOtherHasGovernor)
					return -1;
				else
					return cityID - otherCityID;
			}
		}

		/// <summary>
		/// When the active player has a state religion, a city holding it ranks above one that does
		/// not. Otherwise the number of religions decides, then city ID.
		/// </summary>
		private int CompareReligion(int cityID, int otherCityID)
		{
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			if (mManager.activePlayer().hasStateReligion())
			{
				var eReligion = mManager.activePlayer().getStateReligion();
				if (city.isReligion(eReligion) && !other.isReligion(eReligion))
					return 1;
				if (!city.isReligion(eReligion) && other.isReligion(eReligion))
					return -1;
			}
			if (city.getReligionCount() != other.getReligionCount())
				return city.getReligionCount() - other.getReligionCount();
			else
				return cityID - otherCityID;
		}

		/// <summary>
		/// Population decides, and equal populations fall back to city ID so distinct cities never
		/// compare equal.
		/// </summary>
		private int ComparePopulation(int cityID, int otherCityID)
		{
			City city = Game.city(cityID);
			City other = Game.city(otherCityID);
			if (city.getPopulation() != other.getPopulation())
				return city.getPopulation() - other.getPopulation();
			else
				return cityID - otherCityID;
		}

		protected virtual void updateCityInfo(City pCity)
		{
			// A null city writes nothing.
			if (pCity == null)
				return;

			using (new UnityProfileScope("ClientUI.updateCityInfo"))
			{
				Player player = mManager.activePlayer();

				int iCityID = pCity.getID();
				// Each city has its own tag keyed by city ID, and every key below is written into
				// it.
				UIAttributeTag data = ui.GetUIAttributeTag("City", iCityID);

				//Name
				data.SetTEXT("ListName", TextManager, HelpText.buildCityLinkVariable(pCity, player, false, true));
				// Name and ListName differ only in the third argument passed to the city link
				// builder.
				data.SetTEXT("Name", TextManager, HelpText.buildCityLinkVariable(pCity, player, true, true));

				bool bPlayer = pCity.player() == player;
				bool bIsTeamOrAgent = pCity.isInfoVisible(player.getTeam(), mManager);
				// IsTeamOrAgent is also false for cities with no owning player, even when their
				// info is visible.
				data.SetBool("IsTeamOrAgent", bIsTeamOrAgent && pCity.player() != null);

				// Yields, luxuries, governor, population and color keys are only written for own
				// cities or cities whose info is visible to the player's team. For other cities
				// those keys keep their previous values.
				if (bPlayer || bIsTeamOrAgent)
				{
					List<int> yields = new List<int>((int)Infos.yieldsNum());
					for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
						yields.Add(0);

					using (var yieldListScoped = CollectionCache.GetStringBuilderScoped())
					{
						var yieldList = yieldListScoped.Value;

						for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
						{
							// Yields that have meAddToYield set are folded into their target, but
							// only for own cities. The target uses += so the result is the same
							// whichever of the two yields is processed first.
							yields[(int)eYield] += pCity.calculateCurrentYield(eYield);
							YieldType eAdd = Infos.yield(eYield).meAddToYield;
							if (eAdd != YieldType.NONE)
							{
								if (bPlayer) // add other things to the yields that don't show on the city list
								{
									yields[(int)eAdd] += yields[(int)eYield];
								}
							}
						}

						for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
						{
							// Folded yields get no row of their own here.
							if (Infos.yield(eYield).meAddToYield != YieldType.NONE)
								continue;

							// Own cities list civics, training, growth and culture. Visible
							// foreign cities list civics, training, money and science instead.
							bool bPlayerShow = bPlayer && (eYield == Infos.Globals.CIVICS_YIELD || eYield == Infos.Globals.TRAINING_YIELD || eYield == Infos.Globals.GROWTH_YIELD || eYield == Infos.Globals.CULTURE_YIELD);
							bool bOtherShow = !bPlayer && bIsTeamOrAgent && (eYield == Infos.Globals.CIVICS_YIELD || eYield == Infos.Globals.TRAINING_YIELD || eYield == Infos.Globals.MONEY_YIELD || eYield == Infos.Globals.SCIENCE_YIELD);

							using (var cityListYieldLinkScoped = CollectionCache.GetStringBuilderScoped())
							{
								var cityListYieldLink = cityListYieldLinkScoped.Value;
								UIAttributeTag rateData = data.GetSubTag("-Yield", (int)eYield);
								// The boolean argument is false only for the culture and
								// discontent yields.
								HelpText.buildCityListYieldLink(cityListYieldLink, pCity, eYield, eYield != Infos.Globals.CULTURE_YIELD && eYield != Infos.Globals.DISCONTENT_YIELD, false, false, yields[(int)eYield]);
								rateData.SetKey("Rate", cityListYieldLink);
							}

							if (eYield == Infos.Globals.CULTURE_YIELD)
							{
								// Culture data receives the culture total after folding.
								updateCityCultureData(pCity, data, yields[(int)Infos.Globals.CULTURE_YIELD]);
							}

							if (bPlayerShow || bOtherShow)
							{
								// Two spaces separate entries, and none is added before the first.
								if (yieldList.Length > 0)
								{
									yieldList.Append("  ");
								}
								// Integer division rounds the shown value toward zero to a
								// multiple of 10, so 47 becomes 40 and -47 becomes -40.
								yieldList.Append(HelpText.buildCityYieldLinkVariable(pCity, Game, eYield, true, true, false, true, true, yields[(int)eYield] / 10 * 10).ToString(TextManager));
							}
						}

						data.SetKey("YieldList", yieldList);
					}

					// luxuries
					using (var luxuriesLinkScoped = CollectionCache.GetStringBuilderScoped())
					{
						var luxuriesLink = luxuriesLinkScoped.Value;
						int iNumLuxuries = 0;
						// Each luxury resource the city has appends one icon link, and the same
						// count drives LuxuryCount and HasLuxuries.
						for (ResourceType eResource = 0; eResource < Infos.resourcesNum(); eResource++)
						{
							if (pCity.isLuxury(eResource))
							{
								HelpText.buildResourceIconLink(luxuriesLink, eResource, null, "#ffffffff", 1.0f);
								iNumLuxuries++;
							}
						}
						data.SetKey("Luxuries", luxuriesLink);
						data.SetInt("LuxuryCount", iNumLuxuries);
						data.SetBool("HasLuxuries", iNumLuxuries > 0);
					}

					// governor
					if (pCity.hasGovernor())
					{
						// With a governor, the tag gets their character link and portrait. Without
						// one, it gets the choose-governor help text.
						data.SetBool("HasGovernor", true);
						data.SetTEXT("Governor", TextManager, HelpText.buildCharacterLinkVariable(pCity.governor(), player, true, null, false, false, false, true, true));
						updateCityGovernorPortrait(data, pCity, pCity.governor());
					}
					else
					{
						data.SetBool("HasGovernor", false);
						using (TextBuilder textBuilder = TextBuilder.GetTextBuilder(TextManager))
						{
							HelpText.buildChooseGovernorHelp(textBuilder, pCity, mManager, false, false);
							data.SetKey("Governor", textBuilder.StringBuilder);
						}
					}
					// The choose option is tested before the existing governor, so an own city
					// that can take a governor gets CHOOSE_GOVERNOR even if it already has one.
					// Foreign cities always get NONE.
					if (bPlayer && pCity.canMakeGovernor(null, false, true, true))
					{
						data.SetKey("GovernorType", StringCache.ToStringCached(ItemType.CHOOSE_GOVERNOR));
					}
					else if (bPlayer && pCity.hasGovernor())
					{
						data.SetKey("GovernorType", StringCache.ToStringCached(ItemType.CITY_GOVERNOR));
					}
					else
					{
						data.SetKey("GovernorType", StringCache.ToStringCached(ItemType.NONE)); // disabled
					}

					//Population
					data.SetKey("Population", StringCache.ToStringCached(pCity.getPopulation()));
					// Citizens are shown in the negative color while any citizen still needs an
					// urban tile.
					data.SetKey("Citizens-Color", ColorManager.GetColorHex(pCity.citizensNeedingUrbanTiles() > 0 ? Infos.Globals.COLOR_NEGATIVE : Infos.Globals.COLOR_WHITE));
					// Discontent is shown in the positive color while the city's family military
					// is defending.
					data.SetKey("Discontent-Color", ColorManager.GetColorHex(pCity.isFamilyMilitaryDefending(true) ? Infos.Globals.COLOR_POSITIVE : Infos.Globals.COLOR_WHITE));
				}

				//Culture
				bool bHasCulture = pCity.getCulture() != CultureType.NONE;
				// The culture icon and its help link are only written when the city has a culture
				// level; HasCulture is always written.
				if (bHasCulture)
				{
					data.SetKey("CultureLevel-Icon", Infos.culture(pCity.getCulture()).mzIconName);
					// The help link carries both the culture level and the city ID.
					using (var cultureLevelData = new WidgetDataScope("HELP_LINK", "HELP_CULTURE", StringCache.ToStringCached(pCity.getCulture()), StringCache.ToStringCached(pCity.getID())))
					{
						data.SetKey("CultureLevel-Data", cultureLevelData.DataList);
					}
				}
				data.SetBool("HasCulture", bHasCulture);

				//Connected
				bool bIsConnected = pCity.isConnected();
				// The connected help link is only written for connected cities, while IsConnected
				// is always set.
				if (bIsConnected)
				{
					using (var connectedData = new WidgetDataScope("HELP_LINK", "HELP_CONNECTED", StringCache.ToStringCached(pCity.getID())))
					{
						data.SetKey("Connected-Data", connectedData.DataList);
					}
				}

				data.SetBool("IsConnected", bIsConnected);

				//Citizens
				data.SetInt("Citizens", pCity.getCitizens());
				// Specialists and discontent level are written for every city, visible or not.
				data.SetInt("Specialists", pCity.getSpecialistCount());
				data.SetInt("Discontent", pCity.getDiscontentLevel());

				//Production
				updateCityBuildData(pCity, data);

				//Family
				bool bHasFamily = pCity.hasFamily();
				// The family crest is only written when the city has a family, and HasFamily tells
				// the UI whether it is valid.
				if (bHasFamily)
				{
					data.SetTEXT("Family", TextManager, HelpText.buildFamilyCrestLinkVariable(pCity.getFamily(), Game));
				}
				data.SetBool("HasFamily", bHasFamily);

				//Religion
				using (var religionListScoped = CollectionCache.GetStringBuilderScoped())
				{
					var religionList = religionListScoped.Value;
					bool bHasReligion = false;
					// Holy-city religions are added first so their icons lead the list.
					if (pCity.isReligionHolyCityAny())
					{
						bHasReligion = true;
						for (ReligionType eReligion = 0; eReligion < Infos.religionsNum(); eReligion++)
						{
							if (pCity.isReligionHolyCity(eReligion))
							{
								HelpText.buildReligionIconLink(religionList, eReligion, Game, mManager.activePlayer(), getHolyCityHexString(eReligion), pCity);
							}
						}
					}

					for (ReligionType eReligion = 0; eReligion < Infos.religionsNum(); eReligion++)
					{
						if (pCity.isReligion(eReligion))
						{
							bHasReligion = true;

							// Religions already added as holy cities are skipped here to avoid
							// duplicate icons.
							if (!pCity.isReligionHolyCity(eReligion))
							{
								HelpText.buildReligionIconLink(religionList, eReligion, Game, mManager.activePlayer(), getHolyCityHexString(eReligion), pCity);
							}
						}
					}
					data.SetKey("ReligionList", religionList);
					data.SetBool("HasReligion", bHasReligion);
				}
			}
		}
	}

}
