// The tests share the port I/O stand-in, ChipUtils's static state and the process environment.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
