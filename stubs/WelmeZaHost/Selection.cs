// Stand-in for the game host's client selection: the selected unit and city, the tile and unit under the mouse, previews and the idle-unit cycle queues.
using System.Collections.Generic;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public class Selection
	{
		protected ClientManager mpManager;
		protected Unit mpSelectedUnit;
		protected City mpSelectedCity;
		protected Tile mpSelectedUnitWaypoint;
		protected Tile mpMouseoverTile;
		protected Unit mpMouseoverUnit;
		protected Tile mpAttackPreviewTile;
		protected Unit mpAttackPreviewUnit;
		protected bool mbPreviewOffensive;
		protected bool mbFoundPreview;
		protected bool mbSelectResearch;
		protected bool mbRedrawResearch;
		protected IdleTurnState meIdleTurnState = IdleTurnState.NONE;

		/// <summary>
		/// The panels that show the selection.
		/// </summary>
		protected static readonly ClientUI.DirtyType[] maeSelectionDirty = { ClientUI.DirtyType.SELECTION_PANEL, ClientUI.DirtyType.ACTION_PANEL, ClientUI.DirtyType.QUEUE_PANEL, ClientUI.DirtyType.COMPLETED_BUILDS_PANEL, ClientUI.DirtyType.WATER_CONTROL_PREVIEW };

		/// <summary>
		/// The units each idle-cycle group steps through, in order (filled by the host).
		/// </summary>
		public List<Unit>[] maaCycleUnits = new List<Unit>[(int)UnitCycleGroupType.NUM_TYPES];

		public Selection(ClientManager pManager)
		{
			mpManager = pManager;
			for (int i = 0; i < maaCycleUnits.Length; i++)
			{
				maaCycleUnits[i] = new List<Unit>();
			}
		}

		public virtual void selectUnit(Unit pUnit)
		{
			mpSelectedUnit = pUnit;
			mpSelectedCity = null;
			mpSelectedUnitWaypoint = null;
			mpManager.makeDirty(maeSelectionDirty);
		}

		public virtual void selectCity(City pCity)
		{
			mpSelectedCity = pCity;
			mpSelectedUnit = null;
			mpSelectedUnitWaypoint = null;
			mpManager.makeDirty(maeSelectionDirty);
		}

		public virtual Unit getSelectedUnit() { return mpSelectedUnit; }
		public virtual bool isSelectedUnit() { return mpSelectedUnit != null; }
		public virtual City getSelectedCity() { return mpSelectedCity; }
		public virtual Tile getSelectedUnitWaypoint() { return mpSelectedUnitWaypoint; }
		public virtual Tile getMouseoverTile() { return mpMouseoverTile; }
		public virtual Tile getAttackPreviewTile() { return mpAttackPreviewTile; }
		public virtual Unit getAttackPreviewUnit() { return mpAttackPreviewUnit; }
		public virtual IdleTurnState getCurrentIdleTurnState() { return meIdleTurnState; }

		public virtual void setMouseoverTile(Tile pTile, bool bForce)
		{
			mpMouseoverTile = pTile;
		}

		/// <summary>
		/// The host previews the selected unit's attack on a tile and its defender; the UI fills its attack preview,
		/// and the attack preview of the cities previewed before and now (the client hands on every unit each pass).
		/// </summary>
		public virtual void setAttackPreview(Tile pTile, Unit pDefender)
		{
			foreach (City pCity in new City[] { mpAttackPreviewTile?.city(), pTile?.city() })
			{
				if (pCity != null)
				{
					mpManager.UI.makeDirty(pCity, true);
				}
			}
			mpAttackPreviewTile = pTile;
			mpAttackPreviewUnit = pDefender;
			if (pTile != null && mpSelectedUnit != null)
			{
				mpManager.UI.updateUnitAttackPreviewSelection();
			}
		}

		public virtual void setMouseoverUnit(Unit pUnit)
		{
			mpMouseoverUnit = pUnit;
		}

		public virtual void setPreviewOffensive(bool bPreview)
		{
			mbPreviewOffensive = bPreview;
		}

		public virtual bool isFoundPreview(Tile pTile)
		{
			return mbFoundPreview && pTile != null && pTile == mpMouseoverTile;
		}

		public virtual void selectResearch(bool bShow, bool bRedraw)
		{
			mbSelectResearch = bShow;
			mbRedrawResearch = bRedraw;
			if (bShow)
			{
				mpManager.UI.ShowChooseResearchPopup();
			}
		}

		public virtual List<Unit> getOrderedCycleUnits(UnitCycleGroupType eGroup)
		{
			return maaCycleUnits[(int)eGroup];
		}

		public virtual void clearOrderedCycleQueues()
		{
			foreach (List<Unit> aUnits in maaCycleUnits)
			{
				aUnits.Clear();
			}
		}

		/// <summary>
		/// Only the active player's units are selected by cycling.
		/// </summary>
		public virtual bool shouldSkipUnitSelection(Unit pUnit, bool bIgnoreFree, bool bIgnoreSelected)
		{
			if (pUnit == null || pUnit.getPlayer() != mpManager.getActivePlayer())
			{
				return true;
			}
			return !bIgnoreSelected && pUnit == mpSelectedUnit;
		}

		/// <summary>
		/// Selects the next unit of the idle group after this one.
		/// </summary>
		public virtual void cycleFromUnit(Unit pUnit)
		{
			for (UnitCycleGroupType eGroup = 0; eGroup < UnitCycleGroupType.NUM_TYPES; eGroup++)
			{
				List<Unit> aUnits = getOrderedCycleUnits(eGroup);
				int iIndex = aUnits.IndexOf(pUnit);
				if (iIndex != -1)
				{
					selectUnit((aUnits.Count > 1) ? aUnits[(iIndex + 1) % aUnits.Count] : null);
					return;
				}
			}
		}

		public virtual void cycleGroup(IdleTurnState eState, bool bReverse)
		{
			meIdleTurnState = eState;
			if (eState == IdleTurnState.DECISION)
			{
				// The selection panel shows the pending decision when no unit or city is selected.
				selectUnit(null);
			}
			UnitCycleGroupType eGroup = getCycleGroup(eState);
			if (eGroup != UnitCycleGroupType.NONE)
			{
				List<Unit> aUnits = getOrderedCycleUnits(eGroup);
				if (aUnits.Count > 0)
				{
					selectUnit(bReverse ? aUnits[aUnits.Count - 1] : aUnits[0]);
				}
			}
		}

		protected virtual UnitCycleGroupType getCycleGroup(IdleTurnState eState)
		{
			switch (eState)
			{
				case IdleTurnState.UNIT_CIVILIAN: return UnitCycleGroupType.CIVILIAN;
				case IdleTurnState.UNIT_MILITARY: return UnitCycleGroupType.MILITARY;
				case IdleTurnState.UNIT_EXPLORATION: return UnitCycleGroupType.EXPLORATION;
				default: return UnitCycleGroupType.NONE;
			}
		}
	}
}
