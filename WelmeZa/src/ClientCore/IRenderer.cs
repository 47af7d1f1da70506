/*
 * Declares the world renderer. Assets and spheres are created under a layer name and are then
 * addressed only through RendererHandle values, which later calls move, recolor, retexture, show,
 * hide or destroy. Separate groups of calls mark tiles (boundaries, regions, edges, terrain), take
 * unit and improvement actions, manage waypoints and toggle whole rendering systems.
 * RendererHandle names only NONE, so every live handle is an integer cast to it.
 */
using Ixretec.SystemCore;
using UnityEngine;
using WelmeZa.GameCore;



namespace WelmeZa.ClientCore
{

    public interface IRenderer
    {
        bool HexGridVisible { get; set; }


        RendererHandle createAsset(AssetType eAsset, Vector3 position, string layerName);
        RendererHandle createSphere(Vector3 position, float diameter, string layerName, Color color);
        void update();
        /// <summary>
        /// The handle is passed by ref, so this call can change the caller's own variable as well
        /// as the asset.
        /// </summary>
        void destroyAsset(ref RendererHandle handle);
        void setAssetParent(RendererHandle handle, Transform parent);
        void setAssetPosition(RendererHandle handle, Vector3 position);
        void setPingAssetPosition(RendererHandle handle, Vector3 position);
        void setAssetRotation(RendererHandle handle, Quaternion rotation);
        void setAssetScale(RendererHandle handle, float fScale);
        void setAssetVisible(RendererHandle handle, bool bVisible);
        void setAssetText(RendererHandle handle, StringBuilder zText);
        /// <summary>
        /// This setter and the next three share a setChildren flag that defaults to false.
        /// </summary>
        void setAssetMainColor(RendererHandle handle, Color color, bool setChildren = false);
        void setAssetTeamColor(RendererHandle handle, Color color, bool setChildren = false);
        void setAssetMainTexture(RendererHandle handle, AssetType eTextureAsset, bool setChildren = false);
        void setAssetSaturation(RendererHandle handle, float saturation, bool setChildren = false);
        void setAssetPingColor(RendererHandle handle, Color color);

        void setHealthBarData(RendererHandle handle, int healthPerTick, int currentHealth, int maxHealth, int damagePreview, Vector3 worldPos);

        void setTileBoundaryGroup(int iTileID, int iLayer, ColorType eColor);
        void setTileRegion(int iTileID, ColorType eColor);
        /// <summary>
        /// Unlike the other tile setters, edges also take the Game and the active player, plus an
        /// alpha and a dotted style.
        /// </summary>
        void setTileEdge(int iTileID, DirectionType eDirection, ColorType eColor, float fAlpha, bool bDotted, Game pGame, PlayerType eActivePlayer);
        void forceUpdateTileResource(int iTileID);
        void updateTileTerrain(int iTileID);
        void updateTileTerrain(int iTileID, int iTurn);
        bool isUnitMoving(int iUnitID);
        void setUnitSelected(int iUnitID, bool selected);
        void setRenderingVisible(RenderingSystem eRenderingSystem, bool bVisible);
        void addUnitEvent(UnitAction unitAction);
        void addImprovementEvent(ImprovementAction improvementAction);

        void clearWaypoints();
        void addWaypoint(int iTileID, StringBuilder zText, ColorType eColor);

        float getTerrainHeight(Vector3 position);

        void screenshot();
    }

    public enum RendererHandle
    {
        NONE = -1,
    }

    /// <summary>
    /// Values run from VEGETATION = 0 to GREY_FOW = 5 and choose what setRenderingVisible toggles.
    /// </summary>
    public enum RenderingSystem
    {
        VEGETATION,
        IMPROVEMENTS,
        CITIES,
        CITY_BARS,
        UNITS,
        GREY_FOW,
    }

    /// <summary>
    /// Cells of a 3 by 3 grid, numbered row by row: value = row * 3 + column. So BOTTOM_CENTER is 2
    /// * 3 + 1 = 7, and MIDDLE_CENTER is 1 * 3 + 1 = 4.
    /// </summary>
    public enum RectTransformOffset
    {
        TOP_LEFT = 0,
        TOP_CENTER = 1,
        TOP_RIGHT = 2,
        MIDDLE_LEFT = 3,
        MIDDLE_CENTER = 4,
        MIDDLE_RIGHT = 5,
        BOTTOM_LEFT = 6,
        BOTTOM_CENTER = 7,
        BOTTOM_RIGHT = 8
    }
}
