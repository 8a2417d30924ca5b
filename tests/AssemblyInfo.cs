using Xunit;

// The plug-in and the host stand-ins keep process-wide state (application object, service locator, registries).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
