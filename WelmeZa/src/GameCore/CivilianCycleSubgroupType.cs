/*
 * Two subgroups, SETTLER = 0 and WORKER = 1; NUM_TYPES equals 2.
 */
namespace WelmeZa.GameCore
{
    public enum CivilianCycleSubgroupType
    {
        NONE = -1,
        SETTLER = 0,
        WORKER,
        NUM_TYPES
    }
}
