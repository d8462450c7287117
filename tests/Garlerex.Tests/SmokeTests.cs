using Xunit;
namespace Garlerex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Roda() { Assert.Equal(2, 1 + 1); }
    }
}
