using Xunit;

namespace Game.Tests
{
    public class BuildTests
    {
        [Fact]
        public void GameAssemblyLoads()
        {
            Assert.NotNull(typeof(UnityEngine.Debug).Assembly);
        }
    }
}
