/*
 * Builds the choose-research popup by filling one card per available tech, then starts a
 * background task that asks the AI for its best research and queues recommendation flags for those
 * cards. It also keeps tile preview sets for the renderer: expansion, anchor (water control) and
 * border-expansion tiles. Widget hover enter and exit handlers drive most of these previews. Each
 * enter case that sets a preview, overlay or highlight has a matching exit case that clears it.
 * maeAvailableTechs is shared between the popup build and the background task, and
 * mQueuedTagUpdates is the locked hand-off from that task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using UnityEngine;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
	{
		/// <summary>
		/// Walks every tech type in order and fills cards only for the active player's available
		/// techs. With bFullUpdate false, only each card's target state, the border preview and the
		/// counts are refreshed. bMakeActive decides whether the popup or mini-card path is shown,
		/// and bForcePopup overrides the mini-card option.
		/// </summary>
		public virtual void ShowChooseResearchPopup(bool bFullUpdate = true, bool bMakeActive = true, bool bForcePopup = false)
		{
			Player activePlayer = mManager.activePlayer();
			int activeTechCount = 0;
			int recommendedBorders = 0;
			// Rebuilt on every call. The background task reads it by position, so entry i must
			// stay the tech of card i.
			maeAvailableTechs.Clear();

			for (TechType e = 0; e < Infos.techsNum(); e++) {
				if (activePlayer.isTechAvailable(e)) {
					maeAvailableTechs.Add(e);

					// Cards are packed by the running count, not by tech value. If only techs 0
					// and 3 are available, tech 3 fills card 1.
					UIAttributeTag chooseResearchCard = ui.GetUIAttributeTag("ChooseResearchButtons-Card", activeTechCount);

					if (bFullUpdate) {
						FillTechUnlockInfo(chooseResearchCard, e, false);
						mRedrawTechButton.IsInteractable = activePlayer?.canTechRedraw() ?? false;
						using ( var techTooltip = CollectionCache.GetStringBuilderScoped() ) {
							using ( WidgetDataScope widgetData = new WidgetDataScope("RESEARCH_TECH", e.ToStringCached()) ) {
								chooseResearchCard.DataSB = widgetData.DataList;
								chooseResearchCard.ItemType = widgetData.Type;
							}
							chooseResearchCard.LabelSB = HelpText.removeLink(HelpText.replaceTextLinks(TEXT(techTooltip.Value, Infos.tech(e).mName)));
						}
						chooseResearchCard.SetKey("Image", spriteRepo.GetSpriteName(e));

						if (Infos.tech(e).meBonusDiscover != BonusType.NONE) {
							chooseResearchCard.SetKey("State", "Bonus");
						}
						else {
							chooseResearchCard.SetKey("State", "Normal");
						}

						chooseResearchCard.SetBool("IsQueueEmpty", false);

						// Turns are derived from the whole tech cost, the extra progress already
						// made and the net science yield after units.
						int turnsLeft = Infos.Helpers.turnsLeft(activePlayer.getTechCostWhole(e), activePlayer.getTechProgressExtra(e, true), activePlayer.calculateNetYieldAfterUnits(Infos.Globals.SCIENCE_YIELD));
						chooseResearchCard.SetTEXT("TurnText", TextManager, TEXTVAR_TYPE("TEXT_HELPTEXT_SHOW_CHOOSE_RESEARCH_POPUP_TURNS_LEFT", turnsLeft.TEXTVAR(), Game.turnScaleName(turnsLeft)));
						chooseResearchCard.SetTEXT("TurnTextShort", TextManager, TEXTVAR_TYPE("TEXT_HELPTEXT_RESEARCH_TURNS_LEFT_SHORT", turnsLeft.TEXTVAR(), Game.turnScaleNameShort()));
						// Both flags start from defaults here. ResearchRecommendationCallback
						// later sets IsRecommended for the AI's best tech and turns
						// Advice-IsActive on for it as well.
						chooseResearchCard.SetBool("IsRecommended", false);
						chooseResearchCard.SetBool("Advice-IsActive", Infos.tech(e).meAdvice != TextType.NONE);
					}

					// TARGETED if this tech is itself targeted and not yet acquired. Otherwise
					// TARGETPREREQ if it is an ancestor of any targeted tech, stopping at the
					// first match. Otherwise NONE.
					var targetState = TechNodeTargetState.NONE;

					bool isTechTarget = activePlayer.isTechTarget(e) && !activePlayer.isTechAcquired(e);
					if (isTechTarget)
					{
						targetState = TechNodeTargetState.TARGETED;
					}
					else
					{
						foreach (InfoTech infoTech in Infos.techs())
						{
							if (mManager.activePlayer().isTechTarget(infoTech.meType) && techTree.Node(e).IsAncestorOf(infoTech.meType))
							{
								targetState = TechNodeTargetState.TARGETPREREQ;
								break;
							}
						}
					}

					// Only a directly targeted node offers untargeting. A prerequisite of a target
					// still offers click-to-target.
					var helpType = targetState == TechNodeTargetState.TARGETED ? TechTree.TechNodeHelpType.ES_TT_ClickToUntarget : TechTree.TechNodeHelpType.ES_TT_ClickToTarget;
					using ( WidgetDataScope widgetData = new WidgetDataScope("TECH_TREE_NODE_STATUS_ICON", e.ToStringCached(), ((int)helpType).ToStringCached()) ) {
						chooseResearchCard.SetKey("Target-State", targetState.ToStringCached());
						chooseResearchCard.SetKey("Target-ItemType", widgetData.Type);
						chooseResearchCard.SetKey("Target-Data", widgetData.DataList);
					}
					
					// The panel title is rewritten for each available tech with the same result.
					// mbChooseResearchInitialized becomes true only when a full update finds at
					// least one available tech.
					if (bFullUpdate)
					{
						TechType popupTechDiscovered = activePlayer.getPopupTechDiscovered();
						if (popupTechDiscovered != TechType.NONE)
						{
							InfoTech techDiscoveredInfo = Infos.tech(popupTechDiscovered);
							mChooseResearchPanel.SetKey("Title", TEXT("TEXT_UI_TECH_PANEL_TECH_DISCOVERED", HelpText.buildTechLinkVariable(activePlayer.getPopupTechDiscovered())));
							mChooseResearchPanel.SetKey("Title-Icon", techDiscoveredInfo.mzIconName);
							mChooseResearchPanel.SetKey("Title-Icon-State", techDiscoveredInfo.meBonusDiscover == BonusType.NONE ? "Normal" : "Bonus");
							mChooseResearchPanel.SetBool("Title-Icon-IsActive", true);
							using ( WidgetDataScope widgetData = new WidgetDataScope("HELP_LINK", LinkType.HELP_TECH.ToStringCached(), popupTechDiscovered.ToStringCached()) ) {
								mChooseResearchPanel.SetKey("Title-Icon-Data", widgetData.DataList);
							}
						}
						else
						{
							mChooseResearchPanel.SetKey("Title", TEXT("TEXT_UI_TECH_PANEL_CHOOSE_RESEARCH"));
							mChooseResearchPanel.SetBool("Title-Icon-IsActive", false);
						}

						mbChooseResearchInitialized = true;
					}
					
					// Sums the border growth of every city bonus granted by each available tech's
					// discover bonus. A tech whose bonus grants city bonuses with growth 1 and 2
					// adds 3. Without a full update the sum stays 0.
					if (bFullUpdate)
					{
						BonusType bonusDiscoveredType = Infos.tech(e).meBonusDiscover;
						if (bonusDiscoveredType != BonusType.NONE)
						{
							foreach (BonusType cityBonus in Infos.bonus(bonusDiscoveredType).maeAllCityBonuses)
							{
								recommendedBorders += Infos.bonus(cityBonus).miBorderGrowth;
							}
						}
					}

					activeTechCount++;
				}
			}
			
			// Runs on every call, so a partial update passes 0 here.
			updateBorderExpansionPreview(recommendedBorders);

			if (bFullUpdate)
			{
				// Uses the same invalidation type that ResearchRecommendationCallback stamps on
				// its queued updates.
				invalidateQueuedUpdates(QueuedTagUpdateInvalidation.RESEARCH_UPDATE);
				// Runs off the main thread. AddTask and FreeTask bracket the AI query, and then
				// every card index gets a queued recommendation update. The list is read only
				// after the AI call returns.
				TaskManager.AddBackgroundTask(() => {
					mManager.AddTask();
					TechType bestTech = activePlayer.AI.getBestResearch();
					mManager.FreeTask();

					for (int i = 0; i < maeAvailableTechs.Count; i++)
						ResearchRecommendationCallback(i, maeAvailableTechs[i], bestTech);
					return true;
				}, false);
			}

			// With no available tech the panel reports it cannot research and a count of 0.
			mChooseResearchPanel.SetBool("CanResearch", (activeTechCount > 0));
			mChooseResearchPanel.SetInt("Count", activeTechCount);

			if (bMakeActive)
			{
				makeDirty(DirtyType.IDLE_BUTTONS);
				
				// The full popup opens when forced or when the player does not use mini tech
				// cards. It first closes an open character decision popup and hides the council
				// display, then opens the research popup with UpdateResearchUI as its callback. In
				// mini-card mode the choose-research decision is removed instead, but only after a
				// full update has initialized the panel.
				if (bForcePopup || !activePlayer.isPlayerOption(Infos.Globals.USE_MINI_TECH_CARDS)) {
					if (ui.IsPopupActive("POPUP_MAKE_CHARACTER_DECISION"))
						ui.SetPopupInactive("POPUP_MAKE_CHARACTER_DECISION", true);

					ui.GetUIAttributeTag("CouncilDisplay").SetBool("IsActive", false);
					ui.GetUIAttributeTag("CouncilDisplay").SetBool("HideEffect", true);
					ui.SetPopupActive("POPUP_CHOOSE_RESEARCH", false, null, UpdateResearchUI);
					mChooseResearchPanel.IsActive = true;

					ui.SetUIAttribute("TabOverlay-IsAnyTabOrResearchOpen", true.ToStringCached(), false);
					ui.SetUIAttribute("TabPanel-IsOpen", false.ToStringCached(), false);
				}
				else if (mbChooseResearchInitialized)
				{
					activePlayer.clientRemoveDecisionType(DecisionType.CHOOSE_RESEARCH);
					makeDirty(DirtyType.IDLE_BUTTONS);
					mResearchButton.SetBool("CanRedraw", mManager.activePlayer().canTechRedraw());
				}

				UpdateResearchButtonVisibility();
			}
		}

		/// <summary>
		/// Does not touch the card directly. Two bool updates are added to mQueuedTagUpdates under
		/// its lock, tagged RESEARCH_UPDATE. Advice stays active when the tech has its own advice
		/// or is the best tech.
		/// </summary>
		void ResearchRecommendationCallback(int index, TechType eTech, TechType eBestTech)
		{
			UIAttributeTag chooseResearchCard = ui.GetUIAttributeTag("ChooseResearchButtons-Card", index);
			lock (mQueuedTagUpdates) {
				mQueuedTagUpdates.Add(new QueuedTagUpdateBool {
					invalidationType = QueuedTagUpdateInvalidation.RESEARCH_UPDATE,
					tag = chooseResearchCard,
					key = "IsRecommended",
					value = eTech == eBestTech
				});
				mQueuedTagUpdates.Add(new QueuedTagUpdateBool {
					invalidationType = QueuedTagUpdateInvalidation.RESEARCH_UPDATE,
					tag = chooseResearchCard,
					key = "Advice-IsActive",
					value = Infos.tech(eTech).meAdvice != TextType.NONE || eTech == eBestTech
				});
			}
		}

		/// <summary>
		/// Seeds the input popup with the religion's current name text. On submit it sends the name
		/// keyed by the religion's type string and closes the top popup.
		/// </summary>
		public virtual void ShowRenameReligionPopup(ReligionType eReligion)
		{
			using ( var religionNameRef = CollectionCache.GetStringBuilderScoped() ) {
			TextManager.TEXT(religionNameRef.Value, HelpText.buildReligionVariable(eReligion, Game, GenderType.NONE));
			ui.CreateInputPopup("", TEXT("TEXT_UI_RENAME_RELIGION_POPUP"), religionNameRef.Value.ProfiledToString(), (s) => {
				mManager.sendCustomName(Infos.religion(eReligion).mzType, s);
				ui.TryEscapeToCloseTopPopup();
			}, 20, true);
			}
		}
		/// <summary>
		/// Redraws the union of the old and new preview sets, so tiles leaving the preview are
		/// repainted too. If the old set is {5,6} and the new one is {6,7}, tiles 5, 6 and 7 are
		/// updated. A null tile clears the preview.
		/// </summary>
		protected void updateExpansionPreview(Tile pFromTile)
		{
			using ( var prevTiles = CollectionCache.GetHashSetScoped<int>() ) {
				HashSet<int> prevTileSet = prevTiles.Value;
				prevTileSet.AddRange(expansionTileIDs);

				expansionTileIDs.Clear();

				if (pFromTile != null) {
					// For a tile the active player does not own, the preview holds the tile itself
					// plus the tiles whose owner would change. For an owned tile it holds that
					// tile's expansion tiles.
					if (pFromTile.owner() != mManager.activePlayer()) {
						prevTileSet.Add(pFromTile.getID());
						expansionTileIDs.Add(pFromTile.getID());
						pFromTile.getOwnerChangeTiles(mManager.getActivePlayer(), expansionTileIDs, mManager.getActiveTeam());
					}
					else {
						pFromTile.getExpansionTiles(expansionTileIDs, mManager.activePlayer());
					}
				}

				prevTileSet.AddRange(expansionTileIDs);

				foreach (int tileID in prevTileSet) {
					Interfaces.Renderer.updateTileTerrain(tileID);
				}
			}
		}
		/// <summary>
		/// Answers against the set last built by updateExpansionPreview.
		/// </summary>
		public bool isExpansionPreview(int tileID)
		{
			return expansionTileIDs.Contains(tileID);
		}

		/// <summary>
		/// anchorTiles is filled while an ANCHOR widget is hovered and emptied on exit.
		/// </summary>
		public bool isWaterControlHoverPreview(Tile pTile) { return anchorTiles.Contains(pTile.getID()); }

		public bool isWaterControlPreview(Tile pTile) { return waterControlPreviewTiles.Contains(pTile.getID()); }

		public bool isBorderExpansionPreview(int tileID)
		{
			return borderExpansionPreviewTiles.Contains(tileID);
		}

		/// <summary>
		/// True only while the mouse is over a scroll rect and the UI is being dragged or the wheel
		/// delta is non-zero. Hover effects are skipped while this holds.
		/// </summary>
		protected virtual bool IsScrolling()
		{
			return ui.IsMouseOnScrollRect() && ( ui.IsDraggingUI() || !Input.mouseScrollDelta.y.EpsilonEquals(0.0f) );
		}

		/// <summary>
		/// Dispatches on the widget type. Data slot meaning depends on the type: slot 0 is a unit,
		/// tile or city ID, and slot 1 is a queue index, improvement or project.
		/// </summary>
		public virtual void OnWidgetMouseEnter(WidgetData pWidget)
		{
			if (IsScrolling())
				return;

			switch (pWidget.GetWidgetType()) {
			case ItemType.LAUNCH_OFFENSIVE:
				mManager.Selection.setPreviewOffensive(true);
				break;
			case ItemType.BUILD_QUEUE:
				int queueIndex = pWidget.GetDataInt(1);
				HighlightQueuedSpecialists(true, queueIndex);
				break;
			case ItemType.BUILD_QUEUE_CANCEL:
				int queueIndex2 = pWidget.GetDataInt(1);
				HighlightQueuedSpecialists(true, queueIndex2);
				break;
			case ItemType.RECOMMENDED_IMPROVEMENT:
				ImprovementType eRecommendedImprovement = pWidget.GetDataEnum<ImprovementType>(1, Infos);
				InfoImprovement info = Infos.improvement(eRecommendedImprovement);
				Tile tileRecommendedImprovement = Game.tile(pWidget.GetDataInt(2));
				// With a worker selected, the build mode is set for this improvement on top of the
				// expansion preview.
				if (mManager.Selection.getSelectedUnit()?.isWorker() ?? false) {
					SetTileWidgetMode(TileWidgetModeType.BUILD, eRecommendedImprovement);
				}
				// The expansion preview is shown only for urban or border-spreading improvements.
				// The exit handler checks the same condition before clearing it.
				if (info != null && (info.mbUrban || info.mbSpreadsBorders)) {
					updateExpansionPreview(tileRecommendedImprovement);
				}
				break;
			case ItemType.BUILD_IMPROVEMENT:
				ImprovementType eImprovement = pWidget.GetDataEnum<ImprovementType>(1, Infos);
				InfoImprovement infoImprovement = Infos.improvement(eImprovement);
				Tile tileImprovement = Game.tile(pWidget.GetDataInt(2));
				SetTileWidgetMode(TileWidgetModeType.IMPROVEMENT_YIELD, eImprovement);
				if (infoImprovement != null && (infoImprovement.mbUrban || infoImprovement.mbSpreadsBorders)) {
					updateExpansionPreview(tileImprovement);
				}
				break;
			case ItemType.BUY_TILE:
				Unit unitBuyTile = Game.unit(pWidget.GetDataInt(0));
				if (unitBuyTile != null) {
					updateExpansionPreview(unitBuyTile.tile());
				}
				break;
			case ItemType.BUILD_SPECIALIST:
				Tile tileSpecialist = Game.tile(pWidget.GetDataInt(0));
				// A white overlay at 30% alpha marks the specialist tile. removeTileOverlays
				// clears it on exit.
				mManager.Renderer.drawTileOverlay(tileSpecialist.getID(), tileSpecialist.getWorldPosition(), new Color(1, 1, 1, 0.3f));
				updateExpansionPreview(tileSpecialist);
				break;
			case ItemType.TAB_PANEL_UNIT:
				Unit unitTabPanelUnit = Game.unit(pWidget.GetDataInt(0));
				Tile tileTabPanelUnit = unitTabPanelUnit?.tile();
				if (tileTabPanelUnit != null){
					mManager.Renderer.drawTileOverlay(tileTabPanelUnit.getID(), tileTabPanelUnit.getWorldPosition(), new Color(1, 1, 1, 0.3f));
					mManager.Renderer.drawMinimapTileOverlay(tileTabPanelUnit.getID(), tileTabPanelUnit.getWorldPosition(), new Color(1, 1, 1, 0.3f));
				}
				break;
			case ItemType.ANCHOR:
				Unit selectedUnit = mManager.Selection.getSelectedUnit();
				if ( selectedUnit != null )
				{
					// Replaces anchorTiles with the selected unit's water control tiles. Marking
					// tile edges dirty makes the renderer redraw them.
					List<Tile> waterControlTiles = new List<Tile>();
					selectedUnit.updateWaterControlTiles(waterControlTiles);
					anchorTiles.Clear();
					foreach ( Tile waterControlTile in waterControlTiles )
					{
						anchorTiles.Add( waterControlTile.getID() );
					}
					mManager.Renderer.makeDirty(ClientRenderer.DirtyType.TILE_EDGES);
				}
				break;
			case ItemType.HEAL:
				Unit unit = Game.unit(pWidget.GetDataInt(0));
				if ( unit == mManager.Selection.getSelectedUnit() ) {
					// Healing is shown as negative damage. A heal of 10 HP sets a damage preview
					// of -10 with signed text.
					int PreviewHealHP = -unit.getActiveHealHP();
					mSelectedPanel.SetInt("Unit-DamagePreviewHP", PreviewHealHP);
					mSelectedPanel.SetKey("Unit-DamagePreviewText", TEXT("TEXT_GAME_UNIT_ATTACK_DAMAGE", HelpText.buildSignedTextVariable(PreviewHealHP, false, 0, false)));
					ui.GetUIAttributeTag("Unit", unit.getID()).SetInt("DamagePreviewHP", PreviewHealHP);
				}
				break;
			case ItemType.UNIT_WIDGET:
				Unit unitWidget = Game.unit(pWidget.GetDataInt(0));
				mManager.Selection.setMouseoverUnit(unitWidget);
				break;
			case ItemType.BUILD_PROJECT:
				ProjectType eProject = pWidget.GetDataEnum<ProjectType>(1, Infos);
				InfoBonus buildInfoBonus = Infos.bonus(Infos.project(eProject).meBonus);
				if ( buildInfoBonus != null && buildInfoBonus.miHPCityPercent != 0 )
				{
					City city = Game.city(pWidget.GetDataInt(0));
					// Integer math truncates. With 25% of 20 max HP the preview is -5, and with
					// 10% of 15 it is -(150/100) = -1.
					int buildHealDamage = -(buildInfoBonus.miHPCityPercent * city.getHPMax() / 100);
					getCityWidgetTag(city.getID()).SetInt("DamagePreviewHP", buildHealDamage);
					if ( city == mManager.Selection.getSelectedCity() )
						ui.GetUIAttributeTag("SelectedCityWidget").SetInt("DamagePreviewHP", buildHealDamage);
				}
				break;
			case ItemType.CHOOSE_GOVERNOR:
			case ItemType.CHOOSE_AGENT:
			case ItemType.CITIZENS:
			case ItemType.SPECIALISTS:
			case ItemType.DISCONTENT:
			case ItemType.CONNECTED:
			case ItemType.CITY_HEALTH:
			case ItemType.CITY_STRENGTH:
			case ItemType.CITY_ACTIVE_BUILD:
			case ItemType.CITY_PRODUCTION_YIELD:
			case ItemType.CITY_COMPLETED_BUILD:
			case ItemType.CITY_CREST_CAPITAL:
			case ItemType.CITY_CREST:
				// Every city widget type highlights the city's own tile as the mouseover tile.
				City cityConnected = Game.city(pWidget.GetDataInt(0));
				if ( cityConnected != null ) {
					mManager.Selection.setMouseoverTile(cityConnected.tile(), true);
				}
				break;
			case ItemType.HELP_LINK:
				{
					City cityTarget = null;
					// Where the city ID sits depends on the link type: slot 1 for agent return,
					// capital and city, slot 2 for culture, and slot 3 for family seat. Data too
					// short for that slot leaves no target.
					LinkType linkType = pWidget.GetDataEnum<LinkType>(0, null);
					switch (linkType) {
						case LinkType.HELP_AGENT_RETURN:
						case LinkType.HELP_CAPITAL:
						case LinkType.HELP_CITY:
						{
							if ( pWidget.DataCount > 1 ) {
								cityTarget = Game.city(pWidget.GetDataInt(1));
							}
							break;
						}
						case LinkType.HELP_CULTURE:
						{
							if ( pWidget.DataCount > 2 ) {
								cityTarget = Game.city(pWidget.GetDataInt(2));
							}
							break;
						}
						case LinkType.HELP_FAMILY_SEAT:
						{
							if ( pWidget.DataCount > 3 ) {
								cityTarget = Game.city(pWidget.GetDataInt(3));
							}
							break;
						}
					}

					if ( cityTarget != null ) {
						mManager.Selection.setMouseoverTile(cityTarget.tile(), true);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Undoes the matching enter case. Any widget type without its own case clears the general,
		/// tech, column, character bonus and character tooltips.
		/// </summary>
		public virtual void OnWidgetMouseExit(WidgetData pWidget)
		{
			switch (pWidget.GetWidgetType()) {
			case ItemType.UNIT_WIDGET:
				mManager.Selection.setMouseoverUnit(null);
				break;
			case ItemType.LAUNCH_OFFENSIVE:
				mManager.Selection.setPreviewOffensive(false);
				break;
			case ItemType.BUILD_QUEUE:
				HighlightQueuedSpecialists(false, -1);
				break;
			case ItemType.BUILD_QUEUE_CANCEL:
				HighlightQueuedSpecialists(false, -1);
				break;
			case ItemType.BUILD_IMPROVEMENT:
			case ItemType.RECOMMENDED_IMPROVEMENT:
				ImprovementType eImprovement = pWidget.GetDataEnum<ImprovementType>(1, Infos);
				InfoImprovement info = Infos.improvement(eImprovement);
				// Resets the tile widget mode for both improvement kinds and clears the
				// improvement tooltip.
				SetTileWidgetMode(TileWidgetModeType.NONE, ImprovementType.NONE);
				ui.SetSimpleTooltip(null, "", null, "TOOLTIP_IMPROVEMENT", "ImprovementTooltip", false);
				if (info != null && (info.mbUrban || info.mbSpreadsBorders)) {
					updateExpansionPreview(null);
				}
				break;
			case ItemType.BUY_TILE:
				updateExpansionPreview(null);
				break;
			case ItemType.BUILD_SPECIALIST:
				mManager.Renderer.removeTileOverlays();
				updateExpansionPreview(null);
				break;
			case ItemType.HEAL:
				Unit unit = Game.unit(pWidget.GetDataInt(0));
				if ( unit == mManager.Selection.getSelectedUnit() ) {
					mSelectedPanel.SetInt("Unit-DamagePreviewHP", 0);
					mSelectedPanel.SetKey("Unit-DamagePreviewText", "");
					ui.GetUIAttributeTag("Unit", unit.getID()).SetInt("DamagePreviewHP", 0);
				}
				break;
			case ItemType.ADD_ROAD:
				// Hides the network overlay and restores the overlay toggle saved in
				// meLastActiveOverlay.
				mbShowNetworkOverlay = false;
				mManager.Renderer.setActiveOverlayToggle( meLastActiveOverlay );
				break;
			case ItemType.TAB_PANEL_UNIT:
				Unit unitTabPanelUnit = Game.unit(pWidget.GetDataInt(0));
				Tile tileTabPanelUnit = unitTabPanelUnit?.tile();
				if (tileTabPanelUnit != null){
					// Both the map and minimap overlays drawn on enter are removed.
					mManager.Renderer.removeTileOverlays();
					mManager.Renderer.removeMinimapTileOverlays();
				}

				break;
			case ItemType.ANCHOR:
				anchorTiles.Clear();
				mManager.Renderer.makeDirty(ClientRenderer.DirtyType.TILE_EDGES);
				break;
			case ItemType.BUILD_PROJECT:
				ProjectType eProject = pWidget.GetDataEnum<ProjectType>(1, Infos);
				// Resets the city widget damage preview that the enter case set, and also the
				// selected city widget's preview when this is the selected city.
				if ( Infos.bonus(Infos.project(eProject).meBonus)?.miHPCityPercent != 0 )
				{
					City city = Game.city(pWidget.GetDataInt(0));
					getCityWidgetTag(city.getID()).SetInt("DamagePreviewHP", 0);
					if ( city == mManager.Selection.getSelectedCity() )
						ui.GetUIAttributeTag("SelectedCityWidget").SetInt("DamagePreviewHP", 0);
				}
				break;
			default:
				ui.SetSimpleTooltip(null, "", null, false);
				ui.SetSimpleTooltip(null, "", null, "TOOLTIP_COLUMNS", "TechsTooltip", false);
				ui.SetSimpleTooltip(null, "", null, "TOOLTIP_TECHS", "TechsTooltip", false);
				ui.SetSimpleTooltip(null, "", null, "TOOLTIP_TECH", "TechTooltip", false);
				ui.SetSimpleTooltip(null, "", null, "TOOLTIP_CHARACTER_BONUS", "MarriageTooltip", false);
				ui.SetSimpleTooltip(null, "", null, "TOOLTIP_CHARACTER", "CharacterTooltip", false);
				break;
			}
		}
	}
}
