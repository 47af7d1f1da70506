/*
 * Refreshes the client's panels and widgets by reading the selection and the active player from
 * the manager and writing keys, counts, visibility and widget data onto UI attribute tags. Lists
 * are written as numbered sub-tags or tags with a count key beside them, and panels with button
 * rows hide rows left from a longer list through a high-water count. Some methods only mark a
 * DirtyType or a renderer dirty type for a later pass. Most tooltip methods build a HELP_LINK
 * widget data and hand it to populateHelpTooltip.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using UnityEngine;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
	{
		//
		// Selection and action panels
		//

		/// <summary>
		/// Shows the selected unit, else the selected city, else the decision shown last while it is
		/// pending (else the active player's first pending one), in the selection panel; the decision
		/// shown is remembered.
		/// </summary>
		protected virtual void updateSelectionPanel()
		{
			Unit pUnit = mManager.Selection.getSelectedUnit();
			City pCity = mManager.Selection.getSelectedCity();
			Player pActivePlayer = mManager.activePlayer();
			// Looking up miLastDecision keeps the same decision across passes while it is pending;
			// when that lookup gives null the first pending decision is used, and with none
			// pDecision stays null.
			DecisionData pDecision = pActivePlayer.getDecisionData(miLastDecision) ?? ((pActivePlayer.getNumDecisions() > 0) ? pActivePlayer.getDecisionAt(0) : null);

			// A unit takes priority over a city and a city over a decision: with both a unit and a
			// city selected, only the unit fills the panel.
			if (pUnit != null)
			{
				updateUnitInfo(pUnit);
				updateUnitBannerSelection(pUnit);
				mSelectedPanel.SetInt("UnitID", pUnit.getID());
			}
			else if (pCity != null)
			{
				updateCityInfo(pCity);
				mSelectedPanel.SetInt("CityID", pCity.getID());
			}
			else if (pDecision != null)
			{
				// Stored so the next pass keeps showing this decision instead of jumping back to
				// the first one.
				miLastDecision = pDecision.miID;
				updateDecisionSelection(pDecision);
			}

			// These flags follow the same priority, so at most one of the unit, city and decision
			// views is active, and the panel hides when none applies.
			mSelectedPanel.SetBool("Unit-IsActive", pUnit != null);
			mSelectedPanel.SetBool("City-IsActive", pUnit == null && pCity != null);
			SelectedDecisionPanel.IsActive = (pUnit == null && pCity == null && pDecision != null);
			mSelectedPanel.IsActive = (pUnit != null || pCity != null || pDecision != null);
		}

		/// <summary>
		/// Fills the selected unit's action, promotion and upgrade buttons for the tile it stands
		/// on, one "-Button" sub-tag each, and hides the slots left from a longer list.
		/// </summary>
		protected virtual void updateActionPanel()
		{
			Unit pUnit = mManager.Selection.getSelectedUnit();
			Player pActivePlayer = mManager.activePlayer();
			UIAttributeTag tag = SelectedPanelActionButtons;

			// The list is pooled and returned when the scope ends; the three populate calls fill
			// it in order, so promotion and upgrade buttons follow the action buttons.
			using (var buttonsScope = CollectionCache.GetListScoped<UIActionButtonData>())
			{
				List<UIActionButtonData> actionButtons = buttonsScope.Value;
				// With no selected unit, the populate calls get null for both the unit and the
				// tile.
				Tile pTile = pUnit?.tile();
				PopulateButtonsForTile(tag, actionButtons, pActivePlayer, pUnit, pTile);
				PopulatePromotionButtonsForTile(actionButtons, pActivePlayer, pUnit, pTile);
				PopulateUpgradeButtonsForTile(actionButtons, pActivePlayer, pUnit, pTile);

				for (int i = 0; i < actionButtons.Count; i++)
				{
					UIActionButtonData data = actionButtons[i];
					// Button i is written into slot i, and slots are reused across passes.
					UIAttributeTag actionButton = tag.GetSubTag("-Button", i);

					string spriteName = GetActionIconForButton(data);
					actionButton.SetKey("Icon", ui.GetGameSpriteRepository().GetSpriteNameByName(spriteName));
					// The icon shows only when the button has a non-empty sprite name.
					actionButton.SetKey("IconIsActive", StringCache.ToStringCached(!String.IsNullOrEmpty(spriteName)));
					actionButton.Label = data.Label;
					actionButton.IsInteractable = data.IsInteractable;
					actionButton.ItemType = data.Data.Type;
					actionButton.IsActive = true;

					// The builder is scoped to one loop iteration and is returned before the next
					// button.
					using var usb = CollectionCache.GetStringBuilderScoped();
					data.Data.AppendDataString(usb.Value);
					actionButton.DataSB = usb.Value;
				}

				// Hides the slots from this list's end up to the largest count shown so far: after
				// 5 buttons, a list of 3 hides slots 3 and 4.
				for (int i = actionButtons.Count; i < maxSelectedActionButtonsCount; i++)
				{
					tag.GetSubTag("-Button", i).IsActive = false;
				}
				// The high-water mark only grows, so every slot filled at some point stays within
				// the hiding loop's range.
				maxSelectedActionButtonsCount = Math.Max(maxSelectedActionButtonsCount, actionButtons.Count);

				tag.SetInt("ActionButtons-VisibleCount", actionButtons.Count);
				// The whole row hides when there are no buttons, including when no unit is
				// selected.
				tag.IsActive = actionButtons.Count > 0;
			}
		}

		protected virtual void populateGeneralButtons(Unit pUnit, List<UIActionButtonData> actionButtons)
		{
			// pUnit must be non-null; a unit without a general adds no buttons.
			Character pGeneral = pUnit.general();
			if (pGeneral != null)
			{
				fillCharacterActions(pGeneral, actionButtons);
			}
		}

		/// <summary>
		/// Adds a button for each mission the character can take, or that is always shown.
		/// </summary>
		protected virtual void fillCharacterActions(Character pCharacter, List<UIActionButtonData> actionButtons)
		{
			Player pActivePlayer = mManager.activePlayer();
			for (MissionType eMission = 0; eMission < Infos.missionsNum(); eMission++)
			{
				InfoMission pMission = Infos.mission(eMission);
				// Missions with no character subject, and missions that aim at a visible target,
				// are not offered here.
				if (pMission.meSubjectCharacter == SubjectType.NONE || pMission.mbVisibleTarget)
					continue;
				if (pActivePlayer.canStartMission(eMission, pCharacter, null))
				{
					addMissionSubjectButton(pCharacter, actionButtons, eMission, null, false);
				}
				else if (pMission.mbVisibleAlways && !pMission.mbDisabled && pActivePlayer.isMissionSubjectsValid(eMission, pCharacter, null))
				{
					addMissionSubjectButton(pCharacter, actionButtons, eMission, null, true);
				}
			}
		}

		protected virtual void addMissionSubjectButton(Character pCharacter, List<UIActionButtonData> actionButtons, MissionType eMission, string zTarget, bool bDisabled)
		{
			Player pActivePlayer = mManager.activePlayer();
			using (var labelScope = CollectionCache.GetStringBuilderScoped())
			{
				buildMissionButtonLabel(labelScope.Value, eMission, pCharacter, zTarget, pActivePlayer, bDisabled);
				// The widget data carries the mission, the character ID (-1 when there is none)
				// and the target; the button is interactable only when it is not forced disabled
				// and canStartMission passes with its final argument true.
				actionButtons.Add(new UIActionButtonData(labelScope.Value.ProfiledToString(), "", "",
					CreateWidgetData(ItemType.START_MISSION, eMission, (pCharacter != null) ? pCharacter.getID() : -1, zTarget),
					!bDisabled && pActivePlayer.canStartMission(eMission, pCharacter, zTarget, true), Infos.mission(eMission).mzIcon));
			}
		}

		/// <summary>
		/// The mission's name, followed by the character's name when a character takes it.
		/// </summary>
		protected virtual void buildMissionButtonLabel(StringBuilder output, MissionType eMission, Character pCharacter, string zTarget, Player pPlayer, bool bDisabled)
		{
			// With a character, the label joins the mission name and a character link through the
			// two-part space text; without one it is the mission name alone.
			if (pCharacter != null)
				TEXT(output, "TEXT_HELPTEXT_CONCAT_SPACE_TWO", TEXTVAR_TYPE(Infos.mission(eMission).meName), HelpText.buildCharacterLinkVariable(pCharacter, pPlayer, true, null, false, false, false, true, true));
			else
				TEXT(output, Infos.mission(eMission).meName);
		}

		/// <summary>
		/// One button per mission whose target subject is of the given class, aimed at zTarget.
		/// Returns the number of buttons added.
		/// </summary>
		protected virtual int CreateContextButtons(UIAttributeTag tag, List<UIActionButtonData> actionButtons, Character pCharacter, string zTarget, SubjectClassType eSubjectClass)
		{
			int iCount = 0;
			Player pActivePlayer = mManager.activePlayer();
			for (MissionType eMission = 0; eMission < Infos.missionsNum(); eMission++)
			{
				InfoMission pMission = Infos.mission(eMission);
				// Keeps only missions that do not need a visible target and whose target subject's
				// class equals eSubjectClass.
				if (pMission.mbVisibleTarget || pMission.meSubjectTarget == SubjectType.NONE || Infos.subject(pMission.meSubjectTarget).meClass != eSubjectClass)
					continue;
				// Unlike fillCharacterActions, a mission that cannot start adds no disabled button
				// here, so the count covers only enabled buttons.
				if (pActivePlayer.canStartMission(eMission, pCharacter, zTarget))
				{
					addMissionSubjectButton(pCharacter, actionButtons, eMission, zTarget, false);
					iCount++;
				}
			}
			return iCount;
		}

		protected virtual string GetActionIconForButton(UIActionButtonData data)
		{
			// Uses the button's own icon name unchanged.
			return data.IconName;
		}

		protected virtual string GetAutomateIcon(Unit pUnit)
		{
			// Uses the stop icon while the unit is automated and the start icon otherwise.
			return spriteRepo.GetSpriteNameByName(pUnit.isAutomated() ? "UNIT_ACTION_AUTOMATE_STOP" : "UNIT_ACTION_AUTOMATE");
		}

		//
		// Units
		//

		/// <summary>
		/// The damage preview is the selected unit's attack on this unit while it is the previewed
		/// defender and no damageable city on the tile takes the attack instead.
		/// </summary>
		protected virtual void getUnitWidgetStatus(UIAttributeTag tag, Unit pUnit)
		{
			Unit pAttacker = mManager.Selection.getSelectedUnit();
			Tile pTile = mManager.Selection.getAttackPreviewTile();
			// The attack goes to the city when the selected unit can damage one on the previewed
			// tile; in that case no unit gets the defender preview.
			bool bDamageCity = pAttacker != null && pTile != null && pAttacker.canDamageCity(pTile, true);
			Unit pDefender = mManager.Selection.getAttackPreviewUnit();
			// With unit A selected and a preview tile holding defender B but no damageable city, B
			// shows A's attack damage, A shows its counter damage from B, and every other unit
			// shows 0.
			bool bPreview = pAttacker != null && pTile != null && pUnit == pDefender && !bDamageCity;
			tag.SetInt("HP", pUnit.getHP());
			tag.SetInt("HPMax", pUnit.getHPMax());
			// The previewed defender shows the attack's damage and the attacker its counter damage,
			// as the attack preview computes them.
			if (bPreview)
				tag.SetInt("DamagePreviewHP", pAttacker.attackUnitDamage(pAttacker.tile(), pUnit, 100, -1, true));
			else if (pUnit == pAttacker && pTile != null)
				tag.SetInt("DamagePreviewHP", pAttacker.getCounterAttackDamage(bDamageCity ? null : pDefender, pTile));
			else
				tag.SetInt("DamagePreviewHP", 0);
			tag.SetBool("IsSelected", pUnit == mManager.Selection.getSelectedUnit());
			tag.SetBool("IsPlayer", pUnit.player() == mManager.activePlayer());
		}

		protected virtual string getUnitCooldownIcon(Unit pUnit)
		{
			// Checked in the order sleep, sentry, then pass or skip; a unit with none of these
			// gets the empty string.
			if (pUnit.isSleep())
				return "UNIT_ACTION_SLEEP";
			if (pUnit.isSentry())
				return "UNIT_ACTION_SENTRY";
			if (pUnit.isPass() || pUnit.isSkip())
				return "UNIT_ACTION_PASS";
			return "";
		}

		/// <summary>
		/// Fills one row for each promotion the unit can take; returns the row count.
		/// </summary>
		protected virtual int updateUnitPromotionData(UIAttributeTag tag, Unit pUnit, bool bAll, bool bCanPromote)
		{
			int iCount = 0;
			Player pActivePlayer = mManager.activePlayer();
			for (PromotionType ePromotion = 0; ePromotion < Infos.promotionsNum(); ePromotion++)
			{
				// With bAll every promotion is listed; otherwise only the promotions the active
				// player can give this unit are listed.
				if (!bAll && !pUnit.canPromote(ePromotion, pActivePlayer, false))
					continue;
				// Rows are indexed by iCount rather than by promotion type, so skipped promotions
				// leave no gaps.
				UIAttributeTag promotionTag = tag.GetSubTag("-Promotion", iCount);
				promotionTag.SetKey("Icon", spriteRepo.GetSpriteName(Infos.promotion(ePromotion).meEffectUnit));
				promotionTag.SetTEXT("Name", TextManager, HelpText.buildEffectUnitLinkVariable(Infos.promotion(ePromotion).meEffectUnit, pUnit));
				// The widget data is PROMOTE with the unit ID and the promotion's type string,
				// copied onto the row before the scope is disposed.
				using (WidgetDataScope widgetData = new WidgetDataScope("PROMOTE", pUnit.getID().ToStringCached(), Infos.promotion(ePromotion).SafeTypeString()))
				{
					promotionTag.ItemType = widgetData.Type;
					promotionTag.DataSB = widgetData.DataList;
				}
				// Every row takes its interactability from bCanPromote, whatever bAll selected.
				promotionTag.IsInteractable = bCanPromote;
				promotionTag.IsActive = true;
				iCount++;
			}
			tag.SetInt("Promotions-Count", iCount);
			return iCount;
		}

		/// <summary>
		/// The unit's move preview is drawn with the tile paths.
		/// </summary>
		protected virtual void updateUnitMovementPreview(Unit pUnit)
		{
			mManager.Renderer.makeDirty(ClientRenderer.DirtyType.TILE_PATHS);
		}

		protected virtual void updateUnitList()
		{
			Player pActivePlayer = mManager.activePlayer();
			int iCount = 0;
			for (int i = 0; i < pActivePlayer.getNumUnits(); i++)
			{
				Unit pUnit = pActivePlayer.unitAt(i);
				// Null entries are skipped without using up a row index.
				if (pUnit == null)
					continue;
				UIAttributeTag tag = ui.GetUIAttributeTag("UnitListUnit", StringCache.ToStringCached(iCount));
				tag.SetInt("ID", pUnit.getID());
				tag.SetTEXT("Name", TextManager, HelpText.buildUnitNameVariable(pUnit, Game));
				// OddRow is true for iCount 0, 2, 4 and so on, counting rows from zero.
				tag.SetKey("OddRow", StringCache.ToStringCached(iCount % 2 == 0));
				iCount++;
			}
			// The count is the number of rows written, which can be less than getNumUnits.
			ui.SetUIAttribute<int>("UnitList-NumUnits", iCount);
		}

		public virtual string GetUnitListFilterName(UnitListFilterType eFilter)
		{
			// The filter's enum name is appended to the text key prefix.
			return TEXT("TEXT_UI_UNIT_LIST_FILTER_" + eFilter.ToStringCached());
		}

		protected virtual void GetUnitListFilterTooltip(StringBuilder output, UnitListFilterType eFilter)
		{
			output.Append(GetUnitListFilterName(eFilter));
		}

		public virtual string GetCharacterListFilterName(CharacterListFilterType eFilter)
		{
			return TEXT("TEXT_UI_CHARACTER_LIST_FILTER_" + eFilter.ToStringCached());
		}

		//
		// Cities
		//

		/// <summary>
		/// A dirty city refreshes its map widget and its list row, and the panels that show it
		/// when it is selected.
		/// </summary>
		protected virtual void updateCity(City pCity)
		{
			// A null city is ignored.
			if (pCity == null)
				return;
			updateCityWidget(pCity, false);
			updateCityInfo(pCity);
			// Only the selected city also marks the selection and queue panels for the next pass.
			if (pCity == mManager.Selection.getSelectedCity())
			{
				makeDirty(DirtyType.SELECTION_PANEL);
				makeDirty(DirtyType.QUEUE_PANEL);
			}
		}

		protected virtual UIAttributeTag getCityWidgetTag(int iCityID)
		{
			// City widget tags are keyed by city ID, so each city keeps a single tag.
			return ui.GetUIAttributeTag("CityWidget", iCityID);
		}

		protected virtual void updateCityWidget(City pCity, bool bAttackPreview)
		{
			if (pCity == null)
				return;
			UIAttributeTag tag = getCityWidgetTag(pCity.getID());
			tag.SetTEXT("Name", TextManager, TEXTVAR(pCity.getName()));
			tag.SetInt("HP", pCity.getHP());
			tag.SetInt("HPMax", pCity.getHPMax());
			tag.SetInt("Population", pCity.getPopulation());
			// DamagePreviewHP is written only on an attack-preview refresh; other refreshes leave
			// its earlier value in place.
			if (bAttackPreview)
			{
				Unit pUnit = mManager.Selection.getSelectedUnit();
				Tile pTile = mManager.Selection.getAttackPreviewTile();
				// The preview needs a selected unit, a preview tile holding this city, and a unit
				// that can damage that city; otherwise 0 is written.
				bool bPreview = pUnit != null && pTile != null && pTile.city() == pCity && pUnit.canDamageCity(pTile, true);
				tag.SetInt("DamagePreviewHP", bPreview ? pUnit.attackCityDamage(pUnit.tile(), pCity, 100, true) : 0);
			}
		}

		protected virtual void updateCityBuildData(City pCity, UIAttributeTag data)
		{
			bool bHasBuild = pCity.hasBuild();
			data.SetBool("HasBuild", bHasBuild);
			// When no build exists, only HasBuild is written.
			if (bHasBuild)
			{
				using (WidgetDataScope widgetData = new WidgetDataScope("CITY_ACTIVE_BUILD", pCity.getID().ToStringCached()))
				{
					data.SetKey("Build-ItemType", widgetData.Type);
					data.SetKey("Build-Data", widgetData.DataList);
				}
				data.SetInt("BuildCount", pCity.getBuildCount());
			}
		}

		protected virtual void updateCityCultureData(City pCity, UIAttributeTag data, int iCultureRate)
		{
			data.SetInt("CultureRate", iCultureRate);
			data.SetInt("CultureProgress", pCity.getYieldProgress(Infos.Globals.CULTURE_YIELD));
		}

		protected virtual void updateCityGovernorPortrait(UIAttributeTag data, City pCity, Character pGovernor)
		{
			data.SetInt("Governor-ID", pGovernor.getID());
			data.SetKey("Governor-State", GetCharacterCardBG(pGovernor.getID()));
		}

		protected virtual void updateCityGovernors()
		{
			Player pActivePlayer = mManager.activePlayer();
			for (int i = 0; i < pActivePlayer.getNumCities(); i++)
			{
				City pCity = pActivePlayer.cityAt(i);
				// Covers only the active player's cities.
				getCityWidgetTag(pCity.getID()).SetBool("HasGovernor", pCity.hasGovernor());
			}
		}

		protected virtual void updateCityAgents()
		{
			PlayerType eActivePlayer = mManager.getActivePlayer();
			// Covers every city in the game, whoever owns it.
			foreach (City pCity in Game.getCities())
			{
				getCityWidgetTag(pCity.getID()).SetBool("HasAgent", pCity.hasAgentCharacter(eActivePlayer));
			}
		}

		protected virtual void updateSpecialistWidgets()
		{
			City pCity = mManager.Selection.getSelectedCity();
			// The widgets show only for a selected city that the active player owns.
			bool bActive = pCity != null && pCity.player() == mManager.activePlayer();
			ui.SetUIAttribute<bool>("SpecialistWidgets-IsActive", bActive);
			if (bActive)
			{
				ui.SetUIAttribute<int>("SpecialistWidgets-Count", pCity.getSpecialistCount());
				ui.SetUIAttribute<int>("SpecialistWidgets-UrbanCount", pCity.getUrbanSpecialistCount());
			}
		}

		/// <summary>
		/// Lights the tiles whose specialist is waiting in the selected city's queue; with no
		/// queue index every queued specialist is cleared.
		/// </summary>
		protected virtual void HighlightQueuedSpecialists(bool bHighlight = false, int iQueueIndex = -1)
		{
			// Overlays are removed first, so every early return leaves nothing highlighted.
			mManager.Renderer.removeTileOverlays();
			City pCity = mManager.Selection.getSelectedCity();
			// The method stops here when bHighlight is false, no city is selected, or the index is
			// outside the queue.
			if (!bHighlight || pCity == null || iQueueIndex < 0 || iQueueIndex >= pCity.getBuildCount())
				return;
			CityQueueData pNode = pCity.getBuildQueueNode(iQueueIndex);
			// Only specialist builds are lit, and their miData is read as a tile ID.
			if (pNode.meBuild == Infos.Globals.SPECIALIST_BUILD)
			{
				Tile pTile = Game.tile(pNode.miData);
				// The tile gets a white overlay with alpha 0.3.
				if (pTile != null)
					mManager.Renderer.drawTileOverlay(pTile.getID(), pTile.getWorldPosition(), new Color(1, 1, 1, 0.3f));
			}
		}

		/// <summary>
		/// The build the selected city completed last, while it is the active player's.
		/// </summary>
		protected virtual void updateCompletedBuildsPanel()
		{
			City pCity = mManager.Selection.getSelectedCity();
			UIAttributeTag tag = ui.GetUIAttributeTag("CompletedBuilds");
			// The panel shows only for the active player's own selected city with a completed
			// build; otherwise nothing else is written.
			tag.IsActive = pCity != null && pCity.player() == mManager.activePlayer() && pCity.hasCompletedBuild();
			if (tag.IsActive)
			{
				using (var linkScope = CollectionCache.GetStringBuilderScoped())
				{
					HelpText.getQueueLink(linkScope.Value, pCity.getCompletedBuild(), pCity, Game, false, true);
					tag.SetKey("Name", linkScope.Value);
				}
				// Clicking the link sends CITY_COMPLETED_BUILD with the city ID as its data.
				tag.ItemType = ItemType.CITY_COMPLETED_BUILD.ToStringCached();
				tag.Data = pCity.getID().ToStringCached();
			}
		}

		//
		// Tiles
		//

		protected virtual string getTribeWidgetID(int iTileID)
		{
			// The ID is "TribeWidget" followed by the tile ID.
			return "TribeWidget" + iTileID.ToStringCached();
		}

		protected virtual void updateTileWidgets(Tile pTile)
		{
			// Null tiles are skipped.
			if (pTile == null)
				return;
			updateTribeWidget(pTile);
			updateImprovementWidget(pTile);
		}

		protected virtual void updateTileWidgets()
		{
			// Refreshes every tile's widgets, then runs cleanupImprovementWidgets once after the
			// loop.
			for (int i = 0; i < Game.getNumTiles(); i++)
			{
				updateTileWidgets(Game.tile(i));
			}
			cleanupImprovementWidgets();
		}

		protected virtual void updateAllTribeWidgets()
		{
			// Only tiles recorded in tribeIDs are refreshed.
			foreach (int iTileID in tribeIDs)
			{
				updateTribeWidget(Game.tile(iTileID));
			}
		}

		/// <summary>
		/// Previews the tiles the active player's cities would take when their borders grow.
		/// </summary>
		protected virtual void updateBorderExpansionPreview(int iBorderGrowth)
		{
			using (var prevTiles = CollectionCache.GetHashSetScoped<int>())
			{
				// The old preview is saved before the set is cleared and refilled, and the union
				// of old and new tiles is redrawn so tiles leaving the preview lose it: old {5, 6}
				// and new {6, 7} redraw tiles 5, 6 and 7.
				prevTiles.Value.UnionWith(borderExpansionPreviewTiles);
				borderExpansionPreviewTiles.Clear();
				// A growth of zero or less leaves the preview empty, but the old tiles are still
				// redrawn.
				if (iBorderGrowth > 0)
				{
					Player pActivePlayer = mManager.activePlayer();
					for (int i = 0; i < pActivePlayer.getNumCities(); i++)
					{
						pActivePlayer.cityAt(i).tile().getExpansionTiles(borderExpansionPreviewTiles, pActivePlayer);
					}
				}
				prevTiles.Value.UnionWith(borderExpansionPreviewTiles);
				foreach (int iTile in prevTiles.Value)
				{
					Interfaces.Renderer.updateTileTerrain(iTile);
				}
			}
		}

		/// <summary>
		/// The water the selected unit controls is previewed while that unit is selected.
		/// </summary>
		protected virtual void updateWaterControlPreview()
		{
			// The set is cleared first, so with no selected unit the preview ends up empty.
			waterControlPreviewTiles.Clear();
			Unit pUnit = mManager.Selection.getSelectedUnit();
			if (pUnit != null)
			{
				List<Tile> waterControlTiles = new List<Tile>();
				pUnit.updateWaterControlTiles(waterControlTiles);
				foreach (Tile pTile in waterControlTiles)
				{
					waterControlPreviewTiles.Add(pTile.getID());
				}
			}
			// Tile edges are marked dirty even with no unit, so a preview removed above is redrawn
			// away too.
			mManager.Renderer.makeDirty(ClientRenderer.DirtyType.TILE_EDGES);
		}

		//
		// Characters
		//

		protected virtual string GetCharacterCardBG(int iCharacterID)
		{
			Character pCharacter = Game.character(iCharacterID);
			// Null or dead is checked before leader, so a dead leader shows "Dead".
			if (pCharacter == null || !pCharacter.isAlive())
				return "Dead";
			if (pCharacter.isLeader())
				return "Leader";
			return "Normal";
		}

		protected virtual void updateCharacterListData(Character pCharacter)
		{
			UIAttributeTag tag = ui.GetUIAttributeTag("Character", pCharacter.getID());
			tag.SetTEXT("Name", TextManager, HelpText.buildCharacterLinkVariable(pCharacter, mManager.activePlayer(), true, null, false, false, false, true, true));
			tag.SetKey("State", GetCharacterCardBG(pCharacter.getID()));
			tag.SetBool("IsAlive", pCharacter.isAlive());
		}

		protected virtual void updateCharacters(bool bFull)
		{
			Player pActivePlayer = mManager.activePlayer();
			using (var charactersScope = CollectionCache.GetListScoped<Character>())
			{
				Game.getActiveCharacters(charactersScope.Value);
				int iCount = 0;
				foreach (Character pCharacter in charactersScope.Value)
				{
					// Only the active player's characters get rows.
					if (pCharacter.player() != pActivePlayer)
						continue;
					// A full update also refreshes each character's list tag; otherwise only the
					// row IDs are written.
					if (bFull)
						updateCharacterListData(pCharacter);
					ui.GetUIAttributeTag("CharacterListCharacter", StringCache.ToStringCached(iCount)).SetInt("ID", pCharacter.getID());
					// The post-increment makes the first matching character the selected one and
					// shows its relatives.
					if (iCount++ == 0)
					{
						SelectedCharacter.SetInt("ID", pCharacter.getID());
						updateCharacterRelatives(pCharacter);
					}
				}
				ui.SetUIAttribute<int>("CharacterList-NumCharacters", iCount);
			}
		}

		protected virtual void updateCharacterPortraits()
		{
			Character pLeader = mManager.activePlayer().leader();
			if (pLeader != null)
			{
				ui.SetUIAttribute<int>("Leader-ID", pLeader.getID());
			}
			// The leader portrait hides when the active player has no leader.
			ui.SetUIAttribute<bool>("Leader-IsActive", pLeader != null);
		}

		protected virtual void updateCharacterOpinions()
		{
			Character pLeader = mManager.activePlayer().leader();
			if (pLeader != null)
				updateCharacterListData(pLeader);
		}

		protected virtual void updateCharacterMissions()
		{
			updateCharacters(false);
		}

		protected virtual void updateIgnoreReminders(Character pCharacter)
		{
			// Writes this character's ignore-reminder flag and marks the reminders for the next
			// pass.
			ui.GetUIAttributeTag("Character", pCharacter.getID()).SetBool("IgnoreReminders", mManager.activePlayer().isCharacterIgnoreReminder(pCharacter.getID()));
			makeDirty(DirtyType.REMINDERS);
		}

		protected virtual void updateIgnoreRemindersAdult()
		{
			makeDirty(DirtyType.REMINDERS);
		}

		protected virtual void updateLeaderPanel()
		{
			updateCharacterPortraits();
		}

		protected virtual void updateFamilyPanel()
		{
			Player pActivePlayer = mManager.activePlayer();
			ui.SetUIAttribute<int>("FamilyPanel-NumFamilies", pActivePlayer.getNumFamilies());
			// The first family is shown as selected when any families exist.
			if (pActivePlayer.getNumFamilies() > 0)
				updateFamilySelection(pActivePlayer.getFamilyAt(0));
		}

		protected virtual void updateReligionPanel()
		{
			Player pActivePlayer = mManager.activePlayer();
			// Without a state religion, the religion view is not refreshed.
			if (pActivePlayer.hasStateReligion())
				updateReligionSelection(pActivePlayer.getStateReligion());
		}

		protected virtual void updateTribePanel()
		{
			int iCount = 0;
			// Every tribe type gets a row, so the count equals tribesNum, and the first tribe is
			// selected when there is at least one.
			for (TribeType eTribe = 0; eTribe < Infos.tribesNum(); eTribe++)
			{
				ui.GetUIAttributeTag("TribeListTribe", StringCache.ToStringCached(iCount)).SetKey("Type", Infos.tribe(eTribe).SafeTypeString());
				iCount++;
			}
			ui.SetUIAttribute<int>("TribeList-NumTribes", iCount);
			if (iCount > 0)
				updateTribeSelection(0);
		}

		protected virtual void updatePlayerPanel()
		{
			int iCount = 0;
			for (PlayerType ePlayer = 0; ePlayer < Game.getNumPlayers(); ePlayer++)
			{
				// The active player is left out, so the rows count only the other players.
				if (ePlayer == mManager.getActivePlayer())
					continue;
				ui.GetUIAttributeTag("PlayerListPlayer", StringCache.ToStringCached(iCount)).SetInt("ID", (int)ePlayer);
				// The first other player is selected, and the return value of updatePlayerActions
				// replaces the stored action-button count.
				if (iCount++ == 0)
				{
					SelectedPlayer.SetInt("ID", (int)ePlayer);
					maxSelectedPlayerActionButtonsCount = updatePlayerActions(SelectedPlayer, Game.player(ePlayer), maxSelectedPlayerActionButtonsCount);
				}
			}
			ui.SetUIAttribute<int>("PlayerList-NumPlayers", iCount);
		}

		protected virtual string getHolyCityHexString(ReligionType eReligion)
		{
			// Founded religions use the positive colour and the others use white.
			return ColorManager.GetColorHex(Game.isReligionFounded(eReligion) ? Infos.Globals.COLOR_POSITIVE : Infos.Globals.COLOR_WHITE);
		}

		//
		// Tabs
		//

		protected virtual bool canOpenTabPanel(TabPanelState eState)
		{
			Player pActivePlayer = mManager.activePlayer();
			// Any state not listed here can always open.
			switch (eState)
			{
			case TabPanelState.CHARACTERS:
			case TabPanelState.RELATIONSHIPS:
				return Game.isCharacters();
			case TabPanelState.CITIES:
				return pActivePlayer.getNumCities() > 0;
			case TabPanelState.UNITS:
				return pActivePlayer.getNumUnits() > 0;
			}
			return true;
		}

		protected virtual void updateCanOpenTabPanel(TabPanelState eState)
		{
			ui.SetUIAttribute<bool>("TabPanel-" + eState.ToStringCached() + "-CanOpen", canOpenTabPanel(eState));
		}

		/// <summary>
		/// Publishes which tab is open; a full update also rebuilds the open tab's contents.
		/// </summary>
		protected virtual void updateTabPanelState(bool bFull)
		{
			// An open tab that can no longer open is closed: with the units tab open and the last
			// unit gone, the state falls back to NONE.
			if (mCurrentTabPanel != TabPanelState.NONE && !canOpenTabPanel(mCurrentTabPanel))
				mCurrentTabPanel = TabPanelState.NONE;

			// The open flag and tab name are published on every call, while only a full update
			// rebuilds the contents.
			ui.SetUIAttribute("TabPanel-IsOpen", (mCurrentTabPanel != TabPanelState.NONE).ToStringCached(), false);
			ui.SetUIAttribute("TabPanel-State", mCurrentTabPanel.ToStringCached(), false);

			if (!bFull)
				return;

			switch (mCurrentTabPanel)
			{
			case TabPanelState.CHARACTERS:
				updateCharacters(true);
				break;
			case TabPanelState.RELATIONSHIPS:
				updateFamilyPanel();
				updateReligionPanel();
				break;
			case TabPanelState.DIPLOMACY:
				updateTribePanel();
				updatePlayerPanel();
				break;
			case TabPanelState.CITIES:
				{
					Player pActivePlayer = mManager.activePlayer();
					// Each of the active player's cities has its info refreshed before the list
					// panel is rebuilt.
					for (int i = 0; i < pActivePlayer.getNumCities(); i++)
					{
						updateCityInfo(pActivePlayer.cityAt(i));
					}
					updateCityListPanel();
					break;
				}
			case TabPanelState.UNITS:
				updateUnitList();
				break;
			}
		}

		//
		// Player panels
		//

		protected virtual void updateTechPanel()
		{
			Player pActivePlayer = mManager.activePlayer();
			TechType eTech = pActivePlayer.getTechResearching();
			mResearchButton.SetBool("IsResearching", eTech != TechType.NONE);
			// The name and icon are written only while something is being researched;
			// IsResearching false covers the idle case.
			if (eTech != TechType.NONE)
			{
				mResearchButton.SetTEXT("Name", TextManager, HelpText.buildTechLinkVariable(eTech));
				mResearchButton.SetKey("Icon", spriteRepo.GetSpriteName(eTech));
			}
			UpdateResearchButtonVisibility();
		}

		protected virtual void UpdateResearchButtonVisibility()
		{
			Player pActivePlayer = mManager.activePlayer();
			// The button shows while researching or while the player should choose research; the
			// redraw button depends only on canTechRedraw.
			mResearchButton.IsActive = pActivePlayer.getTechResearching() != TechType.NONE || pActivePlayer.shouldChooseResearch();
			mRedrawTechButton.IsInteractable = pActivePlayer.canTechRedraw();
		}

		/// <summary>
		/// Closing the research popup refreshes the research button and the idle buttons.
		/// </summary>
		protected virtual void UpdateResearchUI(bool bCancel)
		{
			// Closes the popup, clears the open flag, and then marks the tech panel and idle
			// buttons for the next pass.
			mChooseResearchPanel.IsActive = false;
			ui.SetUIAttribute("TabOverlay-IsAnyTabOrResearchOpen", false.ToStringCached(), false);
			makeDirty(DirtyType.TECH_PANEL);
			makeDirty(DirtyType.IDLE_BUTTONS);
		}

		protected virtual void FillTechUnlockInfo(UIAttributeTag tag, TechType eTech, bool bFull)
		{
			tag.SetTEXT("Name", TextManager, HelpText.buildTechLinkVariable(eTech));
			tag.SetKey("Icon", Infos.tech(eTech).mzIconName);
		}

		protected virtual void updateYieldPanel(bool bRates)
		{
			Player pActivePlayer = mManager.activePlayer();
			for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
			{
				UIAttributeTag tag = ui.GetUIAttributeTag("Yield", (int)eYield);
				tag.SetInt("Stockpile", pActivePlayer.getYieldStockpileWhole(eYield));
				// Stockpiles are written on every call, while rates are written only when bRates
				// is true.
				if (bRates)
					tag.SetInt("Rate", pActivePlayer.calculateNetYieldAfterUnits(eYield));
			}
		}

		protected virtual void updateGoalPanel()
		{
			ui.SetUIAttribute<bool>("GoalPanel-IsActive", mManager.activePlayer() != null);
		}

		protected virtual void updateLuxuryPanel()
		{
			Player pActivePlayer = mManager.activePlayer();
			int iCount = 0;
			for (ResourceType eResource = 0; eResource < Infos.resourcesNum(); eResource++)
			{
				// Sums the luxury counts over every resource type.
				iCount += pActivePlayer.getLuxuryCount(eResource);
			}
			mLuxuryButton.SetInt("Count", iCount);
		}

		protected virtual void updateLawsButton()
		{
			mLawsButton.IsActive = mManager.activePlayer() != null;
		}

		protected virtual void updateTurnText()
		{
			ui.SetUIAttribute("TurnText", TEXT("TEXT_UI_TURN", TEXTVAR(Game.getTurn())), false);
		}

		protected virtual void updateTurnTimer()
		{
			ui.SetUIAttribute("TurnTimer-IsActive", Game.isTurnTimer().ToStringCached(), false);
		}

		protected virtual void updateUndoRedoButtons()
		{
			mUndoButton.IsInteractable = Game.canUndo();
			mRedoButton.IsInteractable = Game.canRedo();
		}

		protected virtual void updateCyclerState()
		{
			// Records that the next cycle target changed and marks the idle buttons for the next
			// pass.
			hasNextCycleChanged = true;
			makeDirty(DirtyType.IDLE_BUTTONS);
		}

		protected virtual HotkeyType getIdleTurnStateHotkey(IdleTurnState eState)
		{
			// Any state without a cycle hotkey gives NONE.
			switch (eState)
			{
			case IdleTurnState.UNIT_CIVILIAN:
				return HotkeyType.CYCLE_IDLE_BUILD;
			case IdleTurnState.UNIT_MILITARY:
				return HotkeyType.CYCLE_IDLE_MILITARY;
			case IdleTurnState.UNIT_EXPLORATION:
				return HotkeyType.CYCLE_IDLE_EXPLORATION;
			case IdleTurnState.CITY:
				return HotkeyType.CYCLE_IDLE_CITIES;
			case IdleTurnState.DECISION:
				return HotkeyType.CYCLE_IDLE_DECISIONS;
			}
			return HotkeyType.NONE;
		}

		protected virtual void updateIdleButtonLabel(bool bForce)
		{
			int iIndex = -1;
			// Without a break the last match wins, and the index stays -1 when the current idle
			// state is not in the priority list.
			for (int i = 0; i < IdleCyclePriority.Count; i++)
			{
				if (IdleCyclePriority[i] == mManager.Selection.getCurrentIdleTurnState())
					iIndex = i;
			}
			ui.SetUIAttribute<int>("CycleButton-Current", iIndex);
		}

		//
		// Logs and chat
		//

		/// <summary>
		/// The notifications are the active player's turn summary; a full reset empties the list
		/// shown, so the next update lists every notification anew.
		/// </summary>
		protected virtual void resetNotifications(bool bAll)
		{
			// Only a full reset zeroes the shown count; otherwise nothing changes here.
			if (bAll)
				ui.SetUIAttribute<int>("NotificationLog-Count", 0);
		}

		/// <summary>
		/// One row per notification: a full update rewrites every row, else only the rows added
		/// since the count shown; the reminders in the same log follow.
		/// </summary>
		protected virtual void updateNotificationsPanel(bool bFull, bool bScroll)
		{
			List<string> azSummary = mManager.activePlayer().getTurnSummary();
			// A missing or non-numeric count parses as 0, so every row is written. With 3 rows
			// shown and 5 entries in the summary, a partial update writes rows 3 and 4.
			int.TryParse(ui.GetUIAttribute("NotificationLog-Count"), out int iShown);
			for (int i = bFull ? 0 : iShown; i < azSummary.Count; i++)
			{
				ui.GetUIAttributeTag("NotificationLog-Notification", i).SetKey("Text", azSummary[i]);
			}
			// The count is set to the summary length even when the summary has shrunk and no row
			// was written.
			ui.SetUIAttribute<int>("NotificationLog-Count", azSummary.Count);
			ui.SetUIAttribute<bool>("NotificationLog-ScrollToEnd", bScroll);
			makeDirty(DirtyType.REMINDERS);
		}

		/// <summary>
		/// One row per entry of the active player's game log, with its kind; the event log follows.
		/// </summary>
		protected virtual void updateLogPanel()
		{
			List<PairStruct<string, GameLogType>> aLog = mManager.activePlayer().getLogData();
			// Each entry writes its text and its GameLogType name; after the loop the count is
			// published and the chat list is marked dirty.
			for (int i = 0; i < aLog.Count; i++)
			{
				UIAttributeTag tag = ui.GetUIAttributeTag("EventLog-Log", i);
				tag.SetKey("Text", aLog[i].First);
				tag.SetKey("Type", aLog[i].Second.ToStringCached());
			}
			ui.SetUIAttribute<int>("EventLog-NumLogs", aLog.Count);
			makeDirty(DirtyType.CHAT_LIST);
		}

		protected virtual void updateEventLogPanel()
		{
			ui.SetUIAttribute<bool>("EventLog-IsChat", isChatActive);
		}

		protected virtual void updateAILogPanel()
		{
		}

		protected virtual void updateChatTypes()
		{
			ui.SetUIAttribute("Chat-Type", mChatType.ToStringCached(), false);
		}

		//
		// Tooltips: each fills the tooltip's text from the help of the matching help link
		//

		protected virtual bool populateHelpTooltip(int tooltipId, WidgetData pWidget)
		{
			// The builder is disposed when the using block ends; HasContent tells callers whether
			// the help produced any text.
			using (TextBuilder builder = TextBuilder.GetTextBuilder(TextManager))
			{
				HelpText.buildWidgetHelp(builder, pWidget, mManager);
				ui.GetUIAttributeTag("Tooltip", tooltipId).SetKey("Text", builder.StringBuilder);
				return builder.HasContent;
			}
		}

		protected virtual bool populateUnitTooltip(int tooltipId, Unit pUnit)
		{
			// The unit cache is cleared and refilled with the title and HP before the help text is
			// built.
			unitTooltipDataCache.Clear();
			unitTooltipDataCache.UnitID = pUnit.getID();
			TextManager.TEXT(unitTooltipDataCache.Title, HelpText.buildUnitNameVariable(pUnit, Game));
			unitTooltipDataCache.AddStat(TextManager, TEXTVAR_TYPE("TEXT_UI_UNIT_HP"), TEXTVAR(pUnit.getHP()));
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.HELP_LINK, LinkType.HELP_UNIT, pUnit.getID()));
		}

		protected virtual bool populateTileTooltip(int tooltipId, Tile pTile)
		{
			// Only TileID is refilled here; the text comes from the terrain help for this tile.
			tileTooltipDataCache.Clear();
			tileTooltipDataCache.TileID = pTile.getID();
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.HELP_LINK, LinkType.HELP_TERRAIN, pTile.getTerrain(), pTile.getID()));
		}

		protected virtual bool populateCityTooltip(int tooltipId, City pCity, bool bExtended)
		{
			// Remembers which city's tooltip was shown last.
			lastCityTooltipID = pCity.getID();
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.HELP_LINK, LinkType.HELP_CITY, pCity.getID()));
		}

		protected virtual bool populateCharacterTooltip(int tooltipId, Character pCharacter, bool bForceLeader, bool bAlt)
		{
			// bForceLeader is passed as a data entry of 1 or 0.
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.HELP_LINK, LinkType.HELP_CHARACTER, pCharacter.getID(), bForceLeader ? 1 : 0));
		}

		/// <summary>
		/// A marriage option: its help (already in the builder), the bonus, and the character and
		/// the suitor it marries.
		/// </summary>
		protected virtual bool populateCharacterBonusTooltip(int tooltipId, BonusType eBonus, Character pCharacter, Character pSuitor, TextBuilder builder)
		{
			UIAttributeTag tag = ui.GetUIAttributeTag("Tooltip", tooltipId);
			// The caller fills the builder; this method copies its text and adds the bonus and
			// both character IDs.
			tag.SetKey("Text", builder.StringBuilder);
			tag.SetTEXT("Bonus", TextManager, HelpText.buildBonusLinkVariable(eBonus));
			tag.SetInt("Character-ID", pCharacter.getID());
			tag.SetInt("Suitor-ID", pSuitor.getID());
			return builder.HasContent;
		}

		protected virtual bool populateTechTooltip(int tooltipId, TechType eTech, bool bExtended, bool bShowCost, bool bShowUnlocks)
		{
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.HELP_LINK, LinkType.HELP_TECH, eTech));
		}

		protected virtual bool populateTechsTooltip(int tooltipId, bool bExtended)
		{
			TechType eTech = mManager.activePlayer().getTechResearching();
			// No tooltip is shown while nothing is being researched.
			if (eTech == TechType.NONE)
				return false;
			return populateTechTooltip(tooltipId, eTech, bExtended, true, true);
		}

		protected virtual bool populateImprovementTooltip(int tooltipId, WidgetData pWidget)
		{
			// The widget's second and third entries are passed on as the improvement help link's
			// data.
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.HELP_LINK, LinkType.HELP_IMPROVEMENT, pWidget[1], pWidget[2]));
		}

		protected virtual bool populateEventLogTooltip(int tooltipId, WidgetData pWidget)
		{
			return populateHelpTooltip(tooltipId, pWidget);
		}

		protected virtual bool populateCitiesTooltip(int tooltipId)
		{
			// The cities tooltip uses the cities tab-overlay widget as its help key.
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.TAB_OVERLAY, TabOverlayState.CITIES));
		}

		protected virtual bool populateBuildSpecialistTooltip(int tooltipId, Tile pTile, SpecialistType eSpecialist, bool bTileTooltip)
		{
			return populateHelpTooltip(tooltipId, CreateWidgetData(ItemType.HELP_LINK, LinkType.HELP_SPECIALIST, eSpecialist, pTile.getID()));
		}
	}
}
