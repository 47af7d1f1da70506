/*
 * NONE is -1, so NumPlayers is 0 and NUM_TYPES equals 19, the count of parameters before it.
 */
namespace WelmeZa.GameCore
{
	public enum ScenarioParametersType
	{
		NONE = -1,

		NumPlayers,
		NumTeams,
		Nation,
		Archetype,
		OpponentLevel,
		TribeLevel,
		Advantage,
		SuccessionGender,
		SuccessionOrder,
		Mortality,
		TurnScale,
		EventLevel,
		DifficultyMode,
		Development,
		Difficulty,
		MapSize,
		MapOptions,
		ModOptions,
		Seed,

		NUM_TYPES
	}
}
