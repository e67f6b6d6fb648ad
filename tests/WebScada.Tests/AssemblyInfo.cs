using Xunit;

// Every test uses the one running site and IO server stand-in, whose state they change.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
