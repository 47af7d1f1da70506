/*
 * Holds ClientUI's shared state and its main entry points. The constructor reads the widget tags
 * and registers with the UI host as a listener, makeDirty records changed game objects by ID in
 * per-kind sets, and update runs queued tag writes, checks the turn state and then calls
 * updateDirty. The dirty collections are HashSets, so repeated changes to one object count once.
 * The max...Count fields are high-water marks of filled button slots, used to hide leftover slots,
 * and the -1 IDs mean that nothing is cached or remembered yet.
 */
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
	{
		protected ClientManager mManager;

		/// <summary>
		/// Holds the DirtyType flags for the next pass; because it is a HashSet, marking a flag
		/// twice has no extra effect.
		/// </summary>
		protected HashSet<DirtyType> mseDirty = new HashSet<DirtyType>();
		/// <summary>
		/// Holds tile IDs from makeDirty; each of these tiles is also added to msiDirtyRenameTiles.
		/// </summary>
		protected HashSet<int> msiDirtyTiles = new HashSet<int>();
		protected HashSet<int> msiDirtyRenameTiles = new HashSet<int>();
		/// <summary>
		/// Holds the IDs of tiles whose landmark rename popup was opened; the RENAME_LANDMARK click
		/// fills it.
		/// </summary>
		protected HashSet<int> msiRenamePopupsOpened = new HashSet<int>();
		protected HashSet<int> msiDirtyCities = new HashSet<int>();
		/// <summary>
		/// Cities marked with bAttackPreview go here instead of into msiDirtyCities.
		/// </summary>
		protected HashSet<int> msiDirtyAttackPreviewCities = new HashSet<int>();
		protected HashSet<int> msiDirtyCharacters = new HashSet<int>();
		/// <summary>
		/// makeDirty adds each character ID to both this set and msiDirtyCharacters.
		/// </summary>
		protected HashSet<int> msiDirtyCharactersIgnoreReminders = new HashSet<int>();
		protected HashSet<int> msiDirtyUnits = new HashSet<int>();
		/// <summary>
		/// Holds tag writes waiting for the update pass; update reads and empties it under a lock
		/// on this list.
		/// </summary>
		protected List<QueuedTagUpdate> mQueuedTagUpdates = new List<QueuedTagUpdate>();

		protected bool mbTooltipNeedsUpdate = false;
		/// <summary>
		/// The tooltip caches start with ID -1 until a tooltip fills them; the populate methods
		/// clear and refill them each time.
		/// </summary>
		protected UITileTooltipData tileTooltipDataCache = new UITileTooltipData { TileID = -1 };
		protected UIUnitTooltipData unitTooltipDataCache = new UIUnitTooltipData { UnitID = -1 };
		protected int lastCityTooltipID = -1;
		protected bool wasScrolling = false;

		protected int lastSelectedCityID = -1;
		protected List<CityQueueData> lastSelectedCityQueue = new List<CityQueueData>();
		/// <summary>
		/// Holds the ID of the decision the selection panel showed last; it stays -1 until one is
		/// shown.
		/// </summary>
		protected int miLastDecision = -1;
		protected bool isDecisionCyclingLocked = false;
		protected bool hasNextCycleChanged = false;
		/// <summary>
		/// Holds the unit group of the idle-cycle button clicked last; it is NONE before any click.
		/// </summary>
		protected UnitCycleGroupType lastUnitCycleType = UnitCycleGroupType.NONE;

		protected HashSet<int> expansionTileIDs = new HashSet<int>();
		protected HashSet<int> anchorTiles = new HashSet<int>();
		protected HashSet<int> waterControlPreviewTiles = new HashSet<int>();
		protected HashSet<int> borderExpansionPreviewTiles = new HashSet<int>();
		protected int cachedRecommendationCityID = -1;
		protected int cachedRecommendationWorkerID = -1;

		protected HashSet<int> tribeIDs = new HashSet<int>();
		protected HashSet<int> unfinishedImprovementIDs = new HashSet<int>();
		protected Dictionary<int, string> improvementWidgetIDs = new Dictionary<int, string>();
		protected Dictionary<int, int> tileWidgetOverlayMaxYields = new Dictionary<int, int>();
		protected TileWidgetModeType mTileWidgetMode = TileWidgetModeType.NONE;
		protected ImprovementType mTileWidgetImprovement = ImprovementType.NONE;

		protected List<TechType> maeAvailableTechs = new List<TechType>();
		protected bool mbChooseResearchInitialized = false;
		protected bool mbShowNetworkOverlay = false;
		protected MapOverlayType meLastActiveOverlay;
		protected bool isRoadTo = false;

		protected TabPanelState mCurrentTabPanel = TabPanelState.NONE;
		protected TabOverlayState mCurrentTabOverlay = TabOverlayState.NONE;
		protected bool isChatActive = false;
		protected ChatType mChatType;
		protected PlayerType mChatPlayer = PlayerType.NONE;

		protected bool isCityListInitialized = false;
		protected bool isShowOwnCities = true;
		protected CityListSortType currentCityListSort = CityListSortType.NONE;
		protected CityListSortType currentAgentListSort = CityListSortType.NONE;
		protected YieldType currentAgentYieldSort = YieldType.NONE;
		protected bool isCitySortAscending = false;
		protected bool isAgentSortAscending = false;

		/// <summary>
		/// High-water marks of the button slots each panel has filled; a shorter list hides the
		/// slots from its own count up to these.
		/// </summary>
		protected int maxSelectedPlayerActionButtonsCount = 0;
		protected int maxSelectedTribeActionButtonsCount = 0;
		protected int maxSelectedFamilyActionButtonsCount = 0;
		protected int maxSelectedFamilyCharacterButtonsCount = 0;
		protected int maxSelectedFamilyCityButtonsCount = 0;
		protected int maxSelectedReligionActionButtonsCount = 0;
		protected int maxSelectedReligionCharacterButtonsCount = 0;
		protected int maxSelectedReligionCityButtonsCount = 0;
		protected int maxSelectedCharacterRelativeButtonsCount = 0;
		protected int maxSelectedWorkerButtonsCount = 0;
		protected int maxSelectedActionButtonsCount = 0;

		public ClientUI(ClientManager pManager) : base(pManager.TextManager)
		{
			// mManager is set before initUIAttributeTags and AddListener comes last, so all tags
			// are read before this object is registered for UI events.
			mManager = pManager;
			initUIAttributeTags();
			ui.AddListener(this);
		}

		/// <summary>
		/// Each panel tag is the widget host's tag of the same name, without the member prefix.
		/// </summary>
		protected virtual void initUIAttributeTags()
		{
			// Each tag is looked up once here and kept for later updates.
			mGameUI = ui.GetUIAttributeTag("GameUI");
			mLuxuryButton = ui.GetUIAttributeTag("LuxuryButton");
			mCharacters = ui.GetUIAttributeTag("Characters");
			mUnits = ui.GetUIAttributeTag("Units");
			mTribes = ui.GetUIAttributeTag("Tribes");
			mLawsButton = ui.GetUIAttributeTag("LawsButton");
			mNumGoods = ui.GetUIAttributeTag("NumGoods");
			mResearchButton = ui.GetUIAttributeTag("ResearchButton");
			mRedrawTechButton = ui.GetUIAttributeTag("RedrawTechButton");
			mTechScreenButton = ui.GetUIAttributeTag("TechScreenButton");
			mAutoplayButton = ui.GetUIAttributeTag("AutoplayButton");
			mSelectedPanel = ui.GetUIAttributeTag("SelectedPanel");
			mQuickActionsPanel = ui.GetUIAttributeTag("QuickActionsPanel");
			mQueuePanel = ui.GetUIAttributeTag("QueuePanel");
			mQueueHurryButtons = ui.GetUIAttributeTag("QueueHurryButtons");
			mChooseResearchPanel = ui.GetUIAttributeTag("ChooseResearchPanel");
			mTurnNotification = ui.GetUIAttributeTag("TurnNotification");
			mOverviewMap = ui.GetUIAttributeTag("OverviewMap");
			mFamilyOpinions = ui.GetUIAttributeTag("FamilyOpinions");
			mPlayerFamily = ui.GetUIAttributeTag("PlayerFamily");
			mUndoButton = ui.GetUIAttributeTag("UndoButton");
			mRedoButton = ui.GetUIAttributeTag("RedoButton");
			mReplayTurnButton = ui.GetUIAttributeTag("ReplayTurnButton");
			mCycleTurnButton = ui.GetUIAttributeTag("CycleTurnButton");
			mIsTeamGame = ui.GetUIAttributeTag("IsTeamGame");
			mNumTeams = ui.GetUIAttributeTag("NumTeams");
			SelectedCharacter = ui.GetUIAttributeTag("SelectedCharacter");
			SelectedCharacterPanel = ui.GetUIAttributeTag("SelectedCharacterPanel");
			SelectedPlayer = ui.GetUIAttributeTag("SelectedPlayer");
			SelectedTribe = ui.GetUIAttributeTag("SelectedTribe");
			SelectedFamily = ui.GetUIAttributeTag("SelectedFamily");
			SelectedFamilyPanel = ui.GetUIAttributeTag("SelectedFamilyPanel");
			SelectedDecisionPanel = ui.GetUIAttributeTag("SelectedDecisionPanel");
			SelectedPanelActionButtons = ui.GetUIAttributeTag("SelectedPanelActionButtons");
			SelectedPanelBasicActionButtons = ui.GetUIAttributeTag("SelectedPanelBasicActionButtons");
			mOrdersWidget = ui.GetUIAttributeTag("OrdersWidget");
		}

		/// <summary>
		/// The host hands on a tile, city, unit or character that changed (or a city whose attack
		/// preview changed); the next update refreshes what shows it.
		/// </summary>
		public virtual void makeDirty(GameCoreObject pObject, bool bAttackPreview = false)
		{
			switch (pObject)
			{
			// A tile goes into two sets, a city into one set chosen by bAttackPreview, and a
			// character into two; any other GameCoreObject is ignored.
			case Tile pTile:
				msiDirtyTiles.Add(pTile.getID());
				msiDirtyRenameTiles.Add(pTile.getID());
				break;
			case City pCity:
				(bAttackPreview ? msiDirtyAttackPreviewCities : msiDirtyCities).Add(pCity.getID());
				break;
			case Unit pUnit:
				msiDirtyUnits.Add(pUnit.getID());
				break;
			case Character pCharacter:
				msiDirtyCharacters.Add(pCharacter.getID());
				msiDirtyCharactersIgnoreReminders.Add(pCharacter.getID());
				break;
			}
		}

		/// <summary>
		/// Returns the active player's whole stockpile of the yield that Globals names as
		/// ORDERS_YIELD.
		/// </summary>
		public virtual int OrdersLeft { get { return mManager.activePlayer().getYieldStockpileWhole(Infos.Globals.ORDERS_YIELD); } }

		public virtual TurnState getTurnState()
		{
			// Returns WAITING while another team moves; on this team's turn it returns END_TURN if
			// the active player can end the turn, otherwise IDLE.
			if (!Game.isTeamTurn(mManager.getActiveTeam()))
				return TurnState.WAITING;
			return mManager.activePlayer().canEndTurn(false) ? TurnState.END_TURN : TurnState.IDLE;
		}

		/// <summary>
		/// The client's update pass: applies the tag writes queued by background tasks, marks the
		/// turn text dirty when the turn state changed, then handles every dirty flag and item.
		/// </summary>
		public virtual void update()
		{
			// Queued writes run in order and the list is emptied inside the lock, so a writer that
			// locks the same list waits until Clear is done and no write is dropped between Run
			// and Clear.
			lock (mQueuedTagUpdates)
			{
				for (int i = 0; i < mQueuedTagUpdates.Count; i++)
				{
					mQueuedTagUpdates[i].Run();
				}
				mQueuedTagUpdates.Clear();
			}

			// The turn check needs a ready game; queued writes and dirty handling run either way.
			if (mManager.isGameReady())
			{
				TurnStateInfo turnState = new TurnStateInfo();
				turnState.update(this);
				// A changed turn state marks the turn text and idle buttons dirty, and the new
				// state is kept to compare against on the next call.
				if (!turnState.Equals(mLastTurnLabel))
				{
					mLastTurnLabel = turnState;
					makeDirty(DirtyType.TURN_TEXT);
					makeDirty(DirtyType.IDLE_BUTTONS);
				}
			}

			// Dirty handling runs last so that it also sees the flags set just above.
			updateDirty();
		}
	}
}
