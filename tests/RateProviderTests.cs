using System;
using System.Configuration;
using Xunit;

namespace SelviNex.M3Services.Tests
{
    // through the program's own process: under Mono, System.Web hides the appSettings of a second AppDomain,
    // such as the one the tests run in
    public class RateProviderTests
    {
        // the stand-in of the carriers' rate services, at the address that the program's App.config names
        static RateProviderTests()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ProgramTests.ProgramPath);
            Uri fedEx = new Uri(config.AppSettings.Settings["M3FedExServiceUrl"].Value);
            RateStub.Program.Start(fedEx.GetLeftPart(UriPartial.Authority) + "/");
        }

        static void AssertRates(string provider, string root)
        {
            string request = "<{0}><ShipFromAddress><AddressLines><string>1 Main St</string></AddressLines></ShipFromAddress><Weight>{1}</Weight></{0}>";
            string output;
            Assert.Equal(0, ProgramTests.RunProgram(provider, string.Format(request, root, 4), out output));
            Assert.Contains("<Charge>10.00</Charge>", output);
            Assert.Contains("<Charge>25.00</Charge>", output);

            Assert.Equal(1, ProgramTests.RunProgram(provider, string.Format(request, root, 0), out output));
            Assert.Contains("<Code>-1</Code>", output);
            Assert.Contains("<Content>&lt;Error&gt;Weight must be above zero, not 0&lt;/Error&gt;</Content>", output);
        }

        [Fact]
        public void FedExRatesAreComputedFromTheWeightAndWeightZeroGivesTheFaultDetail()
        {
            AssertRates("FedExRate", "M3FedExRateRequest");
        }

        [Fact]
        public void UpsRatesAreComputedFromTheWeightAndWeightZeroGivesTheFaultDetail()
        {
            AssertRates("UpsRate", "M3UpsRateRequest");
        }
    }
}
