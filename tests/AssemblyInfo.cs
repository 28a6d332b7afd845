using Xunit;

// The library keeps static state (Config.ExternalFile, Log's appender, log4net's repository).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
