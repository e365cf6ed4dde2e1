/*
 * Fetches the service page and its WSDL from the host, and expects the class name and the
 * checkLogin_R_N and Create_OrderPool operations to appear.
 */
using Xunit;

namespace WMSService.Tests
{
    public class HostTests
    {
        [Fact]
        public void ServiceDescribesItselfAndListsItsWebMethods()
        {
            Assert.Contains("WmsImpl", Service.Get("/WMSService/WmsImpl.asmx"));
            string wsdl = Service.Get("/WMSService/WmsImpl.asmx?WSDL");
            Assert.Contains("name=\"checkLogin_R_N\"", wsdl);
            Assert.Contains("name=\"Create_OrderPool\"", wsdl);
        }
    }
}
