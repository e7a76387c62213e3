using Xunit;

// SylaRia.Export keeps one SylaRia in static fields, and SylaRiaCtrl writes tr.sav in the current
// directory: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
