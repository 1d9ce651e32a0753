using Xunit;

// The tests share machine state: Mono's registry, the host file variable and the app's fixed port ranges.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
