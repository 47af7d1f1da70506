/*
 * Numbers option kinds from NONE at 0 upward in declaration order, so inserting a member shifts
 * every later value.
 */
namespace WelmeZa.GameCore
{
	public enum OptionType
	{
		NONE,
		PANEL,

		RESOLUTION,
		MONITOR,
		FRAME_LIMIT,
		GRAPHICS_PRESET,
		RENDERING_QUALITY,
		OVERRIDE_MAX_SCALING,
		UI_HUD_SCALE,
		UI_TOOLTIP_SCALE,
		LANGUAGE,
		FULLSCREEN,

		GRAPHICS,

		PLAYER,

		AUDIO_MUSIC_VOLUME,
		AUDIO_SFX_VOLUME,

		SAVE,
		LOAD,

		LOD_QUALITY,
		TERRAIN_QUALITY,
		FOW_QUALITY,
		SCREEN_SCALE,
		COLOR_BLIND_FILTER,
		COLOR_BLIND_FILTER_STRENGTH,

		EDIT_COLOR,
		CHANGE_COLOR,

		CAMERA_SPEED_SCALE,
		CAMERA_FOLLOW_AI_MOVES,
		FULLSCREEN_MODE,

		TURN_TIMER,
		TURN_STYLE,

		AUDIO_MUSIC_TRACK_SKIP,
		AUDIO_MUSIC_TRACK_NEXT,
		AUDIO_PLAY_TRACK,

		/// <summary>
		/// Equals the count of members above it, so it can size per-option arrays or bound loops.
		/// </summary>
		NUM_TYPES
	};
}
