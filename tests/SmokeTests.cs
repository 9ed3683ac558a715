using Xunit;

namespace Bravedor.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void FrameworkAssemblyLoads()
        {
            Assert.Equal("Bravedor.Framework", typeof(Bravedor.Placeholder).Assembly.GetName().Name);
        }
    }
}
