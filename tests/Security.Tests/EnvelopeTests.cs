using Xunit;
namespace Security.Tests
{
    public class EnvelopeTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
