using Xunit;

// The program keeps process-wide state (AbstractApplication, the mediator, the settings lock), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
