using Xunit;

namespace Tests
{
    public class JobTests
    {
        [Fact]
        public void StartUp()
        {
            using (var s = new Session())
            {
                Assert.Contains("HOST: loaded VI Millionaire 1.0.0 by norvario", s.Output.ToString());
                Assert.Contains("Hooks installed: 87, skipped: 0.", s.Output.ToString());
                Assert.Equal("Millionaire accessibility ready. Press F6 for the key list", s.Spoken[0]);
            }
        }
    }
}
