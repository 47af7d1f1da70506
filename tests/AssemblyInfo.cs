// The mod's Harmony patches are process-wide, so no two tests run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
