/*
 * Enumerations for canvas layering, layout, positioning, tooltip placement, anchors and pivots.
 * Most members have explicit integer values, so reordering them keeps the same numbers;
 * TooltipLocation has none, so its values follow declaration order.
 */
namespace Ixretec.UIInterfaces
{
    /// <summary>
    /// Values rise from Main to LoadScreen with gaps between groups, and NONE sits below at -1.
    /// LoadScreen uses 32767, the largest value a signed 16-bit integer holds.
    /// </summary>
    public enum CanvasSortOrder
    {
        NONE = -1,
        Main = 0,
        Popups = 125,
        StaticUI = 137,
        Menus = 200,
        Console = 202,
        Tooltips = 203,
        Dropdowns = 210,
        LoadScreen = 32767

    }
    public enum GridLayoutScaling
    {
        NONE = 0,
        CONTENT = 1,
        RELATIVE = 2

    }
    public enum LayoutOrientation
    {
        Horizontal = 0,
        Vertical = 1
    }
    public enum LayoutSizingType
    {
        None = 0,
        AutoSizeToContent = 1,
        ExpandContent = 2
    }

    public enum PopupOverlayType
    {
        NONE = -1,
        NORMAL = 0,
        LIGHT = 1,
        DARK = 2

    }

    public enum PositioningMethod
    {
        Anchor = 0,
        Screen = 1,
        World = 2,
        Local = 3,
        Ignore = 4
    }

    public enum StateToggleModeType
    {
        GameObject = 0,
        Visibility = 1
    }

    public enum StateValueModeType
    {
        Normal = 0,
        Inverse = 1
    }

    /// <summary>
    /// Values are implicit, running from Ignore at 0 to Center at 20, so inserting or moving a
    /// member shifts every value after it.
    /// </summary>
    public enum TooltipLocation
    {
        Ignore,
        Mouse,
        Parent,
        BestFit,
        Top,
        Bottom,
        Right,
        Left,
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        TopLeftCorner,
        TopRightCorner,
        BottomLeftCorner,
        BottomRightCorner,
        Center
    }

    public enum TooltipPositioningMethod
    {
        Dynamic = 0,
        Anchor = 1,
        Screen = 2
    }

    public enum UIAnchor
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        VertStretchLeft = 9,
        VertStretchRight = 10,
        VertStretchCenter = 11,
        HorStretchTop = 12,
        HorStretchMiddle = 13,
        HorStretchBottom = 14,
        StretchAll = 15,
        /// <summary>
        /// NumTypes equals the count of the sixteen anchors declared before it, so it must move if
        /// anchors are added.
        /// </summary>
        NumTypes = 16
    }

    public enum UILayoutGroup
    {
        NONE = -1,
        Flow = 0,
        Horizontal = 1,
        Vertical = 2,
        Grid = 3

    }
    public enum UIPivot
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        /// <summary>
        /// NumTypes equals the count of the nine pivots declared before it.
        /// </summary>
        NumTypes = 9
    }
}
