using Xunit;
public class SmokeTest { [Fact] public void Runs() { Assert.Equal("Live Media", TeltaTo.DispatcherState.PRODUCT); } }
