// Stand-in for the game host's client renderer (map drawing and overlays): keeps the state the UI sets and reads, draws nothing.
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public class ClientRenderer
	{
		public enum DirtyType
		{
			TILE_PATHS,
			TILE_EDGES,
		}

		protected HashSet<DirtyType> mseDirty = new HashSet<DirtyType>();
		protected Dictionary<int, Color> mapTileOverlays = new Dictionary<int, Color>();
		protected Dictionary<int, Color> mapMinimapTileOverlays = new Dictionary<int, Color>();
		protected MapOverlayType meActiveOverlay = MapOverlayType.NONE;
		protected MapOverlayType meLockedOverlay = MapOverlayType.NONE;
		protected PlayerType meNetworkOverlayPlayer = PlayerType.NONE;
		protected NetworkType meNetworkOverlay = NetworkType.NONE;
		protected bool mbShowAllMap;
		protected bool mbObserverMap;

		public virtual void makeDirty(DirtyType eDirty) { mseDirty.Add(eDirty); }
		public virtual bool isDirty(DirtyType eDirty) { return mseDirty.Contains(eDirty); }

		public virtual bool isShowAllMap(bool bIncludeObserver = false) { return mbShowAllMap || (bIncludeObserver && mbObserverMap); }
		public virtual void setObserverMap(bool bObserver) { mbObserverMap = bObserver; }

		public virtual MapOverlayType getLockedOverlay() { return meLockedOverlay; }

		/// <summary>
		/// Toggling the active overlay again turns it off.
		/// </summary>
		public virtual void setActiveOverlayToggle(MapOverlayType eOverlay)
		{
			meActiveOverlay = (meActiveOverlay == eOverlay) ? MapOverlayType.NONE : eOverlay;
		}

		public virtual Task prepareNetworkOverlay(PlayerType ePlayer, NetworkType eNetwork)
		{
			meNetworkOverlayPlayer = ePlayer;
			meNetworkOverlay = eNetwork;
			return Task.CompletedTask;
		}

		public virtual void drawTileOverlay(int iTileID, Vector3 vPosition, Color color) { mapTileOverlays[iTileID] = color; }
		public virtual void drawMinimapTileOverlay(int iTileID, Vector3 vPosition, Color color) { mapMinimapTileOverlays[iTileID] = color; }
		public virtual void removeTileOverlays() { mapTileOverlays.Clear(); }
		public virtual void removeMinimapTileOverlays() { mapMinimapTileOverlays.Clear(); }
	}
}
