/*
 * Checks that CheckRootCertificate accepts a thumbprint from its list and rejects an all-ones
 * thumbprint.
 */
using Xunit;

namespace GarvoLin.Tests
{
    public class CommonFunctionsTests
    {
        [Fact]
        public void CheckRootCertificate_TrustsOnlyListedRoots()
        {
            Assert.True(CommonFunctions.CheckRootCertificate("0A3DD8CA328950226D3B7FBF476F8D3816210857"));
            Assert.False(CommonFunctions.CheckRootCertificate("1111111111111111111111111111111111111111"));
        }
    }
}
