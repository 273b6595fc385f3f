/*
 * Sends datagrams to the subnet broadcast address of each Ethernet adapter address that has an
 * IPv4 mask, and listens for datagrams on port 7259. The constructor starts a background thread
 * that binds the listener, waits on receiverReady until it has bound or failed, and rethrows a
 * bind failure; only then does it build one sending socket per address. The thread then keeps
 * exactly one BeginReceive outstanding, and ReceiveCallback raises the static UDPDataReceived for
 * each datagram. Close ends the loop and closes every socket.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace MUCCfgMsgHandler
{
    public class UDP_Broadcast
    {
        public delegate void UDPDataReceivedDelegate(byte[] buff, int count, IPEndPoint remoteIP);
        /// <summary>
        /// Static, so it is shared by all instances, as is UDP_receiver.
        /// </summary>
        public static event UDPDataReceivedDelegate UDPDataReceived;
        private static UdpClient UDP_receiver = null;
        private static int myount = 0;

        private Thread receiveThread;
        private ManualResetEvent receiverReady;
        private ManualResetEvent receiveDone;
        private bool run = false;
        private SocketException receiveError = null;

        private List<UdpNetworkClient> ClientList = new List<UdpNetworkClient>();

        public UDP_Broadcast()
        {

            receiveThread = new Thread(new ThreadStart(UDP_ReceiveData));
            receiverReady = new ManualResetEvent(false);
            receiveDone = new ManualResetEvent(false);

            receiveThread.IsBackground = true;
            receiveThread.Start();
            // Blocks until UDP_ReceiveData has bound the port or stored its error; Reset then
            // returns the event to unsignaled.
            receiverReady.WaitOne();
            receiverReady.Reset();
            // A receive port that is taken fails the construction.
            if (receiveError != null)
            {
                throw receiveError;
            }

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        IPEndPoint myip = new IPEndPoint(ip.Address, 0);
                        if (ip.Address != null && ip.IPv4Mask != null)
                        {
                            byte[] ipAdressBytes = ip.Address.GetAddressBytes();
                            byte[] subnetMaskBytes = ip.IPv4Mask.GetAddressBytes();
                            byte[] broadcastAddress = new byte[4];
                            broadcastAddress[0] = (byte)(ipAdressBytes[0] | ~subnetMaskBytes[0]);
                            broadcastAddress[1] = (byte)(ipAdressBytes[1] | ~subnetMaskBytes[1]);
                            broadcastAddress[2] = (byte)(ipAdressBytes[2] | ~subnetMaskBytes[2]);
                            broadcastAddress[3] = (byte)(ipAdressBytes[3] | ~subnetMaskBytes[3]);

                            if (!( broadcastAddress[0] == 255 && 
                                broadcastAddress[1] == 255 && 
                                broadcastAddress[2] == 255 && 
                                broadcastAddress[3] == 255)
                            )
                            {
                                string brdcstAddr = broadcastAddress[0] + "." + broadcastAddress[1] + "." + broadcastAddress[2] + "." + broadcastAddress[3];

                                IPEndPoint mybdcstip = new IPEndPoint(IPAddress.Parse(brdcstAddr), 7259);

                                UdpClient udpClient;
                                // Port 0 lets the system pick a free port on that local address,
                                // so broadcasts leave from this adapter.
                                udpClient = new UdpClient(myip);
                                udpClient.EnableBroadcast = true;

                                UdpNetworkClient _client = new UdpNetworkClient();
                                _client.udpClient = udpClient;
                                _client.remoteEndpoint = mybdcstip;
                                ClientList.Add(_client);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses 200 ms before each sender, so with three adapters a call takes about 600 ms; a
        /// Send that throws stops the remaining ones.
        /// </summary>
        public void Send(byte[] buffer, int len)
        {
            // dirty fix for non send of first message
            foreach (UdpNetworkClient _client in ClientList)
            {
                Thread.Sleep(200);
                _client.udpClient.Send(buffer, len, _client.remoteEndpoint);
            }
        }

        private void UDP_ReceiveData()
        {
            // Listens on every local address, at the port the senders target.
            IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 7259);
            try
            {
                UDP_receiver = new UdpClient(endpoint);
            }
            catch (SocketException e)
            {
                receiveError = e;
                receiverReady.Set();
                return;
            }
            UDP_receiver.EnableBroadcast = true;
            UDP_receiver.Client.ReceiveTimeout = 60000;
            UDP_receiver.Client.ReceiveBufferSize = 60000;

            UdpState s = new UdpState();
            s.endpoint = endpoint;
            s.udpClient = UDP_receiver;

            myount = 0;
            receiverReady.Set();
            run = true;

            // receiveDone is reset before each BeginReceive and set by ReceiveCallback, so only
            // one receive is pending at a time.
            while (run)
            {
                receiveDone.Reset();
                try
                {
                    UDP_receiver.BeginReceive(ReceiveCallback, s);
                }
                catch
                {
                }
                receiveDone.WaitOne();
            }

        }

        public void ReceiveCallback(IAsyncResult ar)
        {
            UdpClient u = ((UdpState)(ar.AsyncState)).udpClient;
            IPEndPoint e = ((UdpState)(ar.AsyncState)).endpoint;
            try
            {
                // e starts as the listen endpoint and is replaced by the sender's; it is a local
                // copy, so the shared UdpState keeps the original.
                Byte[] receiveBytes = u.EndReceive(ar, ref e);

                if (UDPDataReceived != null)
                {
                    UDPDataReceived(receiveBytes, receiveBytes.Length, e);
                }
            }
            catch
            {
            }
            // Set even after a failure so the loop goes on; after Close the pending receive fails,
            // this still runs, and the loop sees run false and ends.
            receiveDone.Set();

        }

        public void Close()
        {
            run = false;
            foreach (UdpNetworkClient _client in ClientList)
            {
                _client.udpClient.Close();
            }

            if (UDP_receiver != null)
                UDP_receiver.Close();
        }
    }

    class UdpState
    {
        public UdpClient udpClient;
        public IPEndPoint endpoint;
    }

    class UdpNetworkClient
    {
        public UdpClient udpClient;
        public IPEndPoint remoteEndpoint;
    }
}
