using Xunit;

namespace Moonwalk.Tests
{
    [Collection("Game")]
    public class StartupTests
    {
        private readonly GameFixture f;

        public StartupTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void TheGameStartsInItsStartupStateWithLevel1Loaded()
        {
            Assert.IsType<StartupState>(f.FirstState);
            Assert.Equal("Level1", f.FirstLevel);
        }
    }
}
