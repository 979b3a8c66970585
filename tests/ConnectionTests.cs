using Xunit;

namespace Rat6P.Tests {
    public class ConnectionTests : MouseFixture {
        [Fact]
        public void PluggingTheMouseInConnectsTheInterface() {
            Assert.NotNull(Rat.ProfileDevice);
            Assert.Equal(0x17, Rat.GetFirmwareVersion());
            Assert.Empty(Messages);
        }
    }
}
