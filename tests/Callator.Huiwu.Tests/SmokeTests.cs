using Xunit;
namespace Callator.Huiwu.Tests { public class SmokeTests { [Fact] public void Runs() => Assert.True(true); } }
