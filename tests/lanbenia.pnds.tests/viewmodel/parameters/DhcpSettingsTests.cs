using lanbenia.techbase.validation;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The bus settings' DHCP server (ProjectBusSettingsViewModel): loading the adapter's settings
// derives the address pool from the server address; a start needs a valid range, mask and server.
public class DhcpSettingsTests
{
    [Theory]
    [InlineData("192.168.1.10", "192.168.1.60", "192.168.1.110")]
    [InlineData("192.168.1.201", "192.168.1.50", "192.168.1.100")]
    public void ThePoolStartsFiftyAboveTheServerOrAtFifty(string server, string first, string last)
    {
        Assert.Equal([first, last], DhcpConfigurationsValidator.GetIpRangeDHCP(server));
    }

    [Fact]
    public void AStartIsRefusedForAReversedRangeABrokenMaskOrNoIPv4Server()
    {
        Assert.Null(DhcpConfigurationsValidator.GetIpRangeDHCP("0.0.0.0"));
        Assert.True(DhcpConfigurationsValidator.IsValidRangeIPv4("192.168.1.60", "192.168.1.110"));
        Assert.False(DhcpConfigurationsValidator.IsValidRangeIPv4("192.168.1.110", "192.168.1.60"));
        Assert.True(DhcpConfigurationsValidator.IsValidDhcpSubnetMask("255.255.240.0"));
        Assert.False(DhcpConfigurationsValidator.IsValidDhcpSubnetMask("255.0.255.0"));
        Assert.False(DhcpConfigurationsValidator.IsValidDhcpSubnetMask("255.253.0.0"));
        Assert.False(DhcpConfigurationsValidator.IsValidDhcpServerIp("::1"));
    }
}
