/*
 * Checks that RegistrationServices2 returns the ProgId that a ProgId attribute gives a type, using
 * an empty nested class that carries one.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace L2AutoTradeBootstrap.Tests
{
    public class RegistrationServices2Tests
    {
        [ProgId("L2AutoTrade.TestClient")]
        public class ComVisibleClient
        {
        }

        [Fact]
        public void ProgIdOfAType()
        {
            var services = new RegistrationServices2();

            Assert.Equal("L2AutoTrade.TestClient", services.GetProgIdForType(typeof(ComVisibleClient)));
        }
    }
}
