/*
 * Contract for a DHCP server with settable server address, subnet mask and address pool bounds. It
 * can look up a network interface and report each packet as a text description. Start and stop
 * both return a success flag.
 */
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace lanbenia.pnds.service.project.dhcp
{
    public delegate void DHCPServerHandler(string dhcpPacketInfo);

    public interface IDhcpServerService
        {
        bool IsRunningDHCPServer { get; }
        string ServerIP { get; set; }
        string SubnetMask { get; set; }
        string PoolStart { get; set; }
        string PoolEnd { get; set; }

        event PropertyChangedEventHandler PropertyChanged;
        event DHCPServerHandler PacketsDHCP;

        NetworkInterface FindNetworkInterface();
        bool StartDHCPServer();
        bool StopDHCPServer();
    }
}
