/*
 * Runs a minimal DHCPv4 server on its own thread, bound to UDP port 67 of the configured server
 * address, and hands out addresses from a configured pool. The four address properties are
 * validated on assignment and frozen while the server runs, and StartDHCPServer refuses to start
 * unless all four hold valid values. The receive loop answers DISCOVER with OFFER and REQUEST with
 * ACK, broadcasting each reply to port 68 on the subnet broadcast address, and ignores every other
 * message type. Leases live only in memory, keyed by client MAC; they are recorded only on ACK and
 * dropped by StopDHCPServer.
 */
using Nlc;
using lanbenia.pnds.service.comm;
using Serilog;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Interop;
using lanbenia.techbase.validation;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds.service.project.dhcp
{
    public class DhcpServerService : IDhcpServerService
    {
        /// <summary>
        /// Resolved from the IoC container when the service is constructed, so ICommService must be
        /// registered before then.
        /// </summary>
        private readonly ICommService _commService = IocHandler.Instance.ServiceProvider.GetRequiredService<ICommService>();

        /// <summary>
        /// Lease time in seconds, sent as option 51; 86400 seconds is one day.
        /// </summary>
        private readonly int _leaseTime = 86400;
        private UdpClient? _udpServer;
        private bool _isRunningDHCPServer;

        //the network configurations
        private IPAddress? _serverIp;
        private string _serverIpString;

        private IPAddress? _subnetMask;
        private string _subnetMaskString;

        private IPAddress? _poolStart;
        private string _poolStartString;

        private IPAddress? _poolEnd;
        private string _poolEndString;

        //the leases
        private readonly Dictionary<string, IPAddress> _leases = new Dictionary<string, IPAddress>();
        /// <summary>
        /// Colon-separated uppercase hex MAC of the adapter, in the same format as GetClientMac, so
        /// the server can recognize its own broadcasts; it is empty when no adapter was found.
        /// </summary>
        private string _serverMacAddressStr = string.Empty;

        public bool IsRunningDHCPServer
        {
            get => _isRunningDHCPServer;
            protected set
            {
                _isRunningDHCPServer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set server IP
        /// </summary>
        public string ServerIP
        {
            get => _serverIpString;
            set
            {
                // While the server runs, the assignment is silently ignored. An invalid value
                // clears both the parsed and the string form without raising PropertyChanged, and
                // the other address setters follow the same rule.
                if (!_isRunningDHCPServer)
                {
                    if (DhcpConfigurationsValidator.IsValidDhcpServerIp(value))
                    {
                        _serverIp = IPAddress.Parse(value);
                        _serverIpString = value;
                        OnPropertyChanged();
                    }
                    else
                    {
                        _serverIp = null;
                        _serverIpString = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Set subnet mask
        /// </summary>
        public string SubnetMask
        {
            get => _subnetMaskString;
            set
            {
                if (!_isRunningDHCPServer)
                {
                    if (DhcpConfigurationsValidator.IsValidDhcpSubnetMask(value))
                    {
                        _subnetMask = IPAddress.Parse(value);
                        _subnetMaskString = value;
                        OnPropertyChanged();
                    }
                    else
                    {
                        _subnetMask = null;
                        _subnetMaskString = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Configure DHCP pool range (min IP in the range)
        /// </summary>
        public string PoolStart
        {
            get => _poolStartString;
            set
            {
                if (!_isRunningDHCPServer)
                {
                    // The pool start is checked with the server-address validator, not with a
                    // separate pool rule.
                    if (DhcpConfigurationsValidator.IsValidDhcpServerIp(value))
                    {
                        _poolStart = IPAddress.Parse(value);
                        _poolStartString = value;
                        OnPropertyChanged();
                    }
                    else
                    {
                        _poolStart = null;
                        _poolStartString = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Configure DHCP pool range ( max IP in the range)
        /// </summary>
        public string PoolEnd
        {
            get => _poolEndString;
            set
            {
                if (!_isRunningDHCPServer)
                {
                    // Validated as a range against the current PoolStart string, so PoolStart has
                    // to be set first; changing PoolStart later does not recheck this end.
                    if (DhcpConfigurationsValidator.IsValidRangeIPv4(_poolStartString, value))
                    {
                        _poolEnd = IPAddress.Parse(value);
                        _poolEndString = value;
                        OnPropertyChanged();
                    }
                    else
                    {
                        _poolEnd = null;
                        _poolEndString = string.Empty;
                    }
                }
            }
        }

        //DHCP events handling
        public event DHCPServerHandler? PacketsDHCP;

        private void LogInfoToUser(string packetInfo)
        {
            // Subscribers are called on whichever thread logs the message, including the server
            // thread.
            PacketsDHCP?.Invoke(packetInfo);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// used to single out the used network adapter when we don't have an access port / pnds system connected
        /// we look back at our <see cref="ICommService"/> for the adapter info
        /// since the <see cref="ICommService"/> <see cref="ICommService.IsAdapterConnected"/>
        /// this is semi viable.
        /// </summary>
        /// <returns>the matching network interface, or null if no adapter is found</returns>
        public NetworkInterface? FindNetworkInterface()
        {
            NetworkInterface? result = null;
            if (_commService.Adapter is not null)
            {
                result = NetworkInterface
                    .GetAllNetworkInterfaces()
                    .FirstOrDefault(network =>
                    {
                        // Picks the first interface whose description is contained in the
                        // adapter's name.
                        return _commService.Adapter.Name.Contains(network.Description);
                    });
            }

            return result;
        }

        /// <summary>
        /// after we found our used network adapter we can try to get the MacAddress of our Service
        /// </summary>
        private string GetServerMacAddress()
        {
            string macAddress = string.Empty;

            NetworkInterface? result = FindNetworkInterface();

            if (result is not null)
            {
                //retrieved the matching Network interface, extracted the mac - format to canBus <=> : : :
                byte[] macArray = result.GetPhysicalAddress().GetAddressBytes();
                // Writes two uppercase hex digits per byte, so bytes 0A 1B 2C 3D 4E 5F become
                // 0A:1B:2C:3D:4E:5F.
                macAddress = string.Join(":", macArray.Select(b => b.ToString("X2")));
            }

            return macAddress;
        }

        public bool StartDHCPServer()
        {
            // All four addresses must have passed validation, because each invalid assignment
            // resets its field to null.
            if (_serverIp is null || _subnetMask is null || _poolStart is null || _poolEnd is null)
            {
                LogInfoToUser("Cannot start DHCP server");
                IsRunningDHCPServer = false;
                return false;
            }

            _serverMacAddressStr = GetServerMacAddress();

            //Will start the DHCP server on a new thread
            Thread thread = new(DHCPServerLoop);
            // The method returns true as soon as the thread starts, before the socket is bound, so
            // a bind failure is reported only through PacketsDHCP.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return true;
        }

        protected virtual void DHCPServerLoop()
        {
            UdpClient? server = null;
            // A second loop started while one is running falls straight through without binding;
            // because server stays null, it does not stop the running one.
            if (!IsRunningDHCPServer)
            {
                try
                {
                    // Binding fails if the address is not on a local adapter or the port is
                    // already in use, and that ends this thread.
                    _udpServer = new UdpClient(new IPEndPoint(_serverIp, 67));
                    _udpServer.EnableBroadcast = true;
                    server = _udpServer;
                }
                catch (Exception)
                {
                    Log.Error("Cannot start DHCP server with the IP.", "DHCPServerService");
                    LogInfoToUser("Cannot start DHCP server with the IP. Please load adapter settings and try again.");
                    return;
                }
                
                LogInfoToUser("DHCP server started");
                LogInfoToUser($"IP range: {_poolStart} - {_poolEnd}");
                IsRunningDHCPServer = true;

                // The identity check ends this loop once StopDHCPServer or a new start has cleared
                // or replaced _udpServer.
                while (IsRunningDHCPServer && ReferenceEquals(server, _udpServer))
                {
                    try
                    {
                        IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                        // Blocks until a datagram arrives; remote receives the sender, but replies
                        // go to the broadcast address instead.
                        byte[] data = server.Receive(ref remote);

                        ProcessDhcpPacket(data, remote);
                    }
                    catch (SocketException ex) when (ex.ErrorCode == 10004)
                    {
                        //it is customary to set a "close" boolean to true in these cases as "forced"
                        if (ReferenceEquals(server, _udpServer))
                        {
                            // Error 10004 is the Winsock interrupted-call code raised when the
                            // socket is closed during Receive. It clears the running flag only if
                            // this loop still owns the active socket.
                            IsRunningDHCPServer = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure drops the current packet and keeps the loop alive.
                        Log.Error("Cannot Process DHCP Packet", "DHCPServerService");
                    }
                }

                LogInfoToUser("DHCP server closed");
            }
            
            // Runs only when this thread's socket is still the active one, so the socket and state
            // are reset without touching a newer server.
            if (server is not null && ReferenceEquals(server, _udpServer))
            {
                StopDHCPServer();
            }
        }

        public bool StopDHCPServer()
        {
            if (_udpServer != null)
            {
                // Closing the socket makes a blocked Receive on the server thread throw, which
                // ends that loop. When no socket exists, only the MAC and the running flag are
                // reset.
                _udpServer.Close();
                _leases.Clear();
                _udpServer = null;
            }

            _serverMacAddressStr = string.Empty;
            IsRunningDHCPServer = false;
            return true;
        }
        
        private void ProcessDhcpPacket(byte[] data, IPEndPoint clientEndPoint)
        {
            //a valid package must be at least 240 bytes long
            //this is clearly specified in the RFC
            if (data.Length < 240)
            {
                return;
            }
            
            // The 240 bytes checked above are the fixed 236-byte header plus the 4-byte magic
            // cookie, so options start at offset 240.
            byte messageType = GetDhcpMessageType(data);
            string clientMac = GetClientMac(data);

            //stops processing the package and sending requests if the DHCP servers receives their own broadcasted packages
            if (clientMac.Equals(_serverMacAddressStr))
            {
                return;
            }

            LogInfoToUser($"Received: {GetMessageTypeName(messageType)} from MAC: {clientMac}");

            // Only DISCOVER (1) and REQUEST (3) get replies; a packet without option 53 yields
            // type 0 and is only logged as UNKNOWN.
            switch (messageType)
            {
                case 1: SendDhcpOffer(data, clientMac); break;
                case 3: SendDhcpAck(data, clientMac); break;
            }
        }

        private void SendDhcpOffer(byte[] request, string macAddress)
        {
            // The offered address is not reserved. The REQUEST handler computes the address again
            // rather than reading it from the request's options.
            IPAddress? availableIp = GetAvailableIp(macAddress);
            if (availableIp is null)
            {
                LogInfoToUser("No available IP in pool!");
                return;
            }
           
            byte[] offer = BuildDhcpResponse(request, availableIp, 2);
            SendResponse(offer);

            LogInfoToUser($"OFFER sent: {availableIp} to {macAddress}");
        }

        private void SendDhcpAck(byte[] request, string macAddress)
        {
            IPAddress? availableIp = GetAvailableIp(macAddress);
            if (availableIp is null)
            {
                return;
            }

            // The lease is stored before replying, so a repeated REQUEST from the same MAC gets
            // the same address.
            _leases[macAddress] = availableIp;

            byte[] ack = BuildDhcpResponse(request, availableIp, 5);
            SendResponse(ack);

            LogInfoToUser($"ACK sent: {availableIp} to {macAddress}");
        }

        private byte[] BuildDhcpResponse(byte[] request, IPAddress offeredIp, byte messageType)
        {
            // The reply is a fixed 300-byte, zero-filled buffer. Fields not written here, such as
            // ciaddr, giaddr, sname, file and everything after the end option, stay zero.
            byte[] response = new byte[300];

            // op 2 marks a reply; hardware type and length are echoed, and hops is zeroed.
            response[0] = 2;
            response[1] = request[1];
            response[2] = request[2];
            response[3] = 0;
            // The transaction ID (bytes 4-7) and secs and flags (bytes 8-11) are echoed, so the
            // client can match the reply and its broadcast flag is kept.
            Array.Copy(request, 4, response, 4, 4);
            Array.Copy(request, 8, response, 8, 4);
            // yiaddr at offset 16 carries the offered address, and siaddr at offset 20 carries the
            // server address.
            Array.Copy(offeredIp.GetAddressBytes(), 0, response, 16, 4);

            byte[] serverIpBytes = _serverIp.GetAddressBytes();
            Array.Copy(serverIpBytes, 0, response, 20, 4);

            //returning the MAC address bytes
            Array.Copy(request, 28, response, 28, 16);

            // Cookie Magic + end
            response[236] = 99;
            response[237] = 130;
            response[238] = 83;
            response[239] = 99;

            // Options follow the cookie at 240 in the order 53 message type, 54 server identifier,
            // 51 lease time and 1 subnet mask, each two bytes plus its data, so the end marker
            // lands at offset 261.
            int opt = 240;

            // Message Type
            response[opt++] = 53;
            response[opt++] = 1;
            response[opt++] = messageType;

            // Server Identifier
            response[opt++] = 54;
            response[opt++] = 4;
            Array.Copy(serverIpBytes, 0, response, opt, 4);
            opt += 4;

            // Lease Time
            response[opt++] = 51;
            response[opt++] = 4;

            // Option values are big-endian, so 86400 is written as 00 01 51 80.
            byte[] lease = BitConverter.GetBytes(_leaseTime);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lease);
            }

            Array.Copy(lease, 0, response, opt, 4);
            opt += 4;

            // Subnet Mask
            response[opt++] = 1;
            response[opt++] = 4;
            Array.Copy(_subnetMask.GetAddressBytes(), 0, response, opt, 4);
            opt += 4;

            // End
            response[opt] = 255;

            return response;
        }

        private void SendResponse(byte[] data)
        {
            IPAddress broadcast = GetBroadcastAddress(_serverIp, _subnetMask);

            // Replies always go to the subnet broadcast on port 68, which relies on
            // EnableBroadcast having been set when the socket was created.
            _udpServer.Send(data, data.Length, new IPEndPoint(broadcast, 68));
        }

        private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipBytes = address.GetAddressBytes();
            byte[] maskBytes = subnetMask.GetAddressBytes();

            if (ipBytes.Length != maskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastBytes = new byte[ipBytes.Length];
            for (int i = 0; i < broadcastBytes.Length; i++)
            {
                broadcastBytes[i] = (byte)(ipBytes[i] | (maskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastBytes);
        }

        private IPAddress? GetAvailableIp(string macAddress)
        {
            // A known MAC keeps its leased address, so repeated DISCOVERs and REQUESTs from it get
            // the same answer.
            if (_leases.TryGetValue(macAddress, out var existingIp))
            {
                return existingIp;
            }

            uint start = IpToUInt(_poolStart);
            uint end = IpToUInt(_poolEnd);

            // Collect all IPs already in use (reserved)
            var usedIps = _leases.Values.Select(ip => IpToUInt(ip)).ToHashSet();

            // Find the first free IP in the pool that isn't used
            for (uint ip = start; ip <= end; ip++)
            {
                if (!usedIps.Contains(ip))
                {
                    return UIntToIp(ip);
                }
            }

            // If we reach here, no free IP is available
            return null;
        }

        private static byte GetDhcpMessageType(byte[] data)
        {
            // Scan the options after the magic cookie for the message type option
            for (int offset = 240; offset < data.Length - 2; offset++)
            {
                // The scan tests every byte instead of stepping over option lengths, so the first
                // 53,1 pair anywhere in the options wins. The loop bound keeps offset + 2 inside
                // the array.
                if (data[offset] == 53 && data[offset + 1] == 1)
                {
                    return data[offset + 2];
                }
            }

            return 0; // No message type found
        }

        private static string GetClientMac(byte[] data)
        {
            // Takes the first six bytes of chaddr at offset 28, whatever the hardware length field
            // says.
            return string.Join(":", data.Skip(28).Take(6).Select(b => b.ToString("X2")));
        }

        private static string GetMessageTypeName(byte type) => type switch
        {
            1 => "DISCOVER",
            2 => "OFFER",
            3 => "REQUEST",
            4 => "DECLINE",
            5 => "ACK",
            6 => "NAK",
            7 => "RELEASE",
            8 => "INFORM",
            _ => "UNKNOWN"
        };

        private static uint IpToUInt(IPAddress ip)
        {
            byte[] bytes = ip.GetAddressBytes();
            if (BitConverter.IsLittleEndian) 
                Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        private static IPAddress UIntToIp(uint ip)
        {
            // Inverse of IpToUInt, so incrementing the integer advances the last octet and carries
            // into the earlier ones.
            byte[] bytes = BitConverter.GetBytes(ip);
            if (BitConverter.IsLittleEndian) 
                Array.Reverse(bytes);
            return new IPAddress(bytes);
        }
    }
}
