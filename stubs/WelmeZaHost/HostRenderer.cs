// Stand-in for the game host's engine renderer (IRenderer): hands out asset handles and keeps what it is told, draws nothing.
using System.Collections.Generic;
using Ixretec.SystemCore;
using UnityEngine;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public class HostRenderer : IRenderer
	{
		protected int miNextHandle;
		protected HashSet<RendererHandle> mseAssets = new HashSet<RendererHandle>();
		protected HashSet<int> mseSelectedUnits = new HashSet<int>();
		protected HashSet<RenderingSystem> mseHiddenSystems = new HashSet<RenderingSystem>();

		public List<UnitAction> maUnitEvents = new List<UnitAction>();
		public List<ImprovementAction> maImprovementEvents = new List<ImprovementAction>();
		public List<int> maiWaypointTiles = new List<int>();

		public bool HexGridVisible { get; set; }

		protected virtual RendererHandle newHandle()
		{
			RendererHandle eHandle = (RendererHandle)(miNextHandle++);
			mseAssets.Add(eHandle);
			return eHandle;
		}

		public virtual RendererHandle createAsset(AssetType eAsset, Vector3 position, string layerName) { return newHandle(); }
		public virtual RendererHandle createSphere(Vector3 position, float diameter, string layerName, Color color) { return newHandle(); }
		public virtual void update() { }

		public virtual void destroyAsset(ref RendererHandle handle)
		{
			mseAssets.Remove(handle);
			handle = RendererHandle.NONE;
		}

		public virtual void setAssetParent(RendererHandle handle, Transform parent) { }
		public virtual void setAssetPosition(RendererHandle handle, Vector3 position) { }
		public virtual void setPingAssetPosition(RendererHandle handle, Vector3 position) { }
		public virtual void setAssetRotation(RendererHandle handle, Quaternion rotation) { }
		public virtual void setAssetScale(RendererHandle handle, float fScale) { }
		public virtual void setAssetVisible(RendererHandle handle, bool bVisible) { }
		public virtual void setAssetText(RendererHandle handle, StringBuilder zText) { }
		public virtual void setAssetMainColor(RendererHandle handle, Color color, bool setChildren = false) { }
		public virtual void setAssetTeamColor(RendererHandle handle, Color color, bool setChildren = false) { }
		public virtual void setAssetMainTexture(RendererHandle handle, AssetType eTextureAsset, bool setChildren = false) { }
		public virtual void setAssetSaturation(RendererHandle handle, float saturation, bool setChildren = false) { }
		public virtual void setAssetPingColor(RendererHandle handle, Color color) { }
		public virtual void setHealthBarData(RendererHandle handle, int healthPerTick, int currentHealth, int maxHealth, int damagePreview, Vector3 worldPos) { }
		public virtual void setTileBoundaryGroup(int iTileID, int iLayer, ColorType eColor) { }
		public virtual void setTileRegion(int iTileID, ColorType eColor) { }
		public virtual void setTileEdge(int iTileID, DirectionType eDirection, ColorType eColor, float fAlpha, bool bDotted, Game pGame, PlayerType eActivePlayer) { }
		public virtual void forceUpdateTileResource(int iTileID) { }
		public virtual void updateTileTerrain(int iTileID) { }
		public virtual void updateTileTerrain(int iTileID, int iTurn) { }
		/// <summary>
		/// In this stub no unit is ever reported as moving, whatever was passed to addUnitEvent.
		/// </summary>
		public virtual bool isUnitMoving(int iUnitID) { return false; }

		public virtual void setUnitSelected(int iUnitID, bool selected)
		{
			if (selected)
			{
				mseSelectedUnits.Add(iUnitID);
			}
			else
			{
				mseSelectedUnits.Remove(iUnitID);
			}
		}

		public virtual void setRenderingVisible(RenderingSystem eRenderingSystem, bool bVisible)
		{
			if (bVisible)
			{
				mseHiddenSystems.Remove(eRenderingSystem);
			}
			else
			{
				mseHiddenSystems.Add(eRenderingSystem);
			}
		}

		public virtual void addUnitEvent(UnitAction unitAction) { maUnitEvents.Add(unitAction); }
		public virtual void addImprovementEvent(ImprovementAction improvementAction) { maImprovementEvents.Add(improvementAction); }
		public virtual void clearWaypoints() { maiWaypointTiles.Clear(); }
		/// <summary>
		/// Only the tile ID is kept in this stub; the waypoint text and color are dropped.
		/// </summary>
		public virtual void addWaypoint(int iTileID, StringBuilder zText, ColorType eColor) { maiWaypointTiles.Add(iTileID); }
		/// <summary>
		/// This stub treats all terrain as flat, at height 0.
		/// </summary>
		public virtual float getTerrainHeight(Vector3 position) { return 0f; }
		public virtual void screenshot() { }
	}
}
