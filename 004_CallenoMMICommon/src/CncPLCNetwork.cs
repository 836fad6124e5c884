/*
 * Shares a range of PLC R registers among controllers over UDP multicast. CncPLCNetwork reads the
 * network ID, first register and register count from CNC parameters and, when the ID is nonzero,
 * builds a sender and a receiver on the same group and port. Every 100 ms the sender multicasts an
 * XML RegPacket holding only the registers that changed since its last send. The receiver writes
 * incoming values into the local R registers and records when each sender ID was last heard. A 50
 * ms timer then flags IDs silent for more than 0.3 s in R registers 512 and 513.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Xml;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class CncPLCNetwork
    {
        int NetID;
        int Start_RNo;
        int R_Length;

        CncPLCNetworkSend m_PLCSend;
        CncPLCNetworkReceive m_PLCReceive;

        #region PLC Send

        TimerCallback SendTimerDelegate;
        Timer SendTimer;
        #endregion

        #region PLC Receive

        TimerCallback ReceiveTimerDelegate;
        Timer ReceiveTimer;
        #endregion

        private IPAddress mcastAddress;
        string LocalIPAddress;

        public CncPLCNetwork()
        {
            // Parameters 3236 to 3238 give this node's network ID, the first shared R register and
            // how many registers to share.
            NetID = Cnc.Param[3236];
            Start_RNo = Cnc.Param[3237];
            R_Length = Cnc.Param[3238];

            // An ID of 0 leaves the network off: no sockets or timers are created and the timer
            // fields stay null.
            if (NetID == 0) return;

            mcastAddress = IPAddress.Parse("224.168.100.2");
            string LocalIP = Dns.GetHostName();
            IPHostEntry _IPHost = System.Net.Dns.Resolve(LocalIP);
            // Takes the first address the host name resolves to; both sockets bind to it and use
            // it as the multicast interface.
            LocalIPAddress = _IPHost.AddressList[0].ToString();
            // Sender and receiver use the same group and port 11000; packets carrying this node's
            // own ID are not applied to registers (see PutRValue).
            m_PLCSend = new CncPLCNetworkSend(NetID, Start_RNo, R_Length, mcastAddress, 11000, LocalIPAddress);
            m_PLCReceive = new CncPLCNetworkReceive(NetID, Start_RNo, R_Length, mcastAddress, 11000, LocalIPAddress);
            #region Send
            SendTimerDelegate = new TimerCallback(m_PLCSend.SendTimer_Tick);
            // Due time 0 and a 100 ms period, so the first send runs immediately on a thread-pool
            // thread.
            SendTimer = new Timer(SendTimerDelegate, null, 0, 100);
            #endregion

            #region Receive
            ReceiveTimerDelegate = new TimerCallback(m_PLCReceive.ReceiveTimer_Tick);
            // The timeout scan runs every 50 ms, independently of incoming packets.
            ReceiveTimer = new Timer(ReceiveTimerDelegate, null, 0, 50);

            // Starts the asynchronous receive loop; ReceiveData starts the next receive after each
            // datagram.
            m_PLCReceive.ReceiveBroadcastMessages();
            #endregion
        }

        /// <summary>
        /// Stops whichever timers were created; both are null when the network ID was 0.
        /// </summary>
        ~CncPLCNetwork()
        {
            if (SendTimer != null) SendTimer.Dispose();
            if (ReceiveTimer != null) ReceiveTimer.Dispose();
        }
    }

    public class CncPLCNetworkSend
    {
        int NetID;
        int Start_RNo;
        int R_Length;
        /// <summary>
        /// Last value sent for each shared register, indexed by register number minus Start_RNo.
        /// Entries start at 0, so a register that holds 0 is not sent until it changes.
        /// </summary>
        int[] RValueBackup;

        # region Multicast定 variables宣告
        private IPAddress mcastAddress;
        private int mcastSendPort;
        private Socket mcastSendSocket;
        #endregion

        public CncPLCNetworkSend(int ID, int S_No, int Length, IPAddress BroadAddress, int usePort, string LocalIP)
        {
            NetID = ID;
            Start_RNo = S_No;
            R_Length = Length;
            mcastAddress = BroadAddress;
            mcastSendPort = usePort;

            RValueBackup = new int[R_Length];
            for (int i = 0; i < R_Length; i++)
            {
                RValueBackup[i] = 0;
            }
            JoinMulticastGroup(LocalIP);
        }

        ~CncPLCNetworkSend()
        {
            if (mcastSendSocket != null) return;
        }

        #region Multicast定 functions
        /// <summary>
        /// 初始化multicastSocket物件，綁定區域Port，設定Socket選項為加入廣播群組
        /// </summary>
        public void JoinMulticastGroup(string LocalIP)
        {
            try
            {
                // 建立multicastSocket物件
                mcastSendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // 建立區域IP物件給綁定Port與設定Socket選項使用
                IPAddress localIP = IPAddress.Parse(LocalIP);
                // Port 0 lets the system pick the local sending port; only the destination uses
                // the shared port.
                IPEndPoint localEP = new IPEndPoint(localIP, 0);

                // 綁定Port
                mcastSendSocket.Bind(localEP);

                // 初始化IPMulticastRequest物件
                MulticastOption MRequest = new MulticastOption(mcastAddress, localIP);

                // 設定Socket選項為加入廣播群組
                mcastSendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, MRequest);
            }
            catch (Exception exp)
            {
                // Setup failures are written to the console and not rethrown, so construction
                // still completes.
                Console.WriteLine("\n" + exp.ToString());
            }
        }
        #endregion

        public void SendTimer_Tick(object sender)
        {
            BroadcastMessage();
        }

        public void BroadcastMessage()
        {
            try
            {
                // Skips sending when the ID is 0 or the register range is empty.
                if (NetID != 0 && R_Length != 0)
                {
                    IPEndPoint RemoteEP = new IPEndPoint(mcastAddress, mcastSendPort);
                    // A packet goes out on every tick even when nothing changed, then holding only
                    // the empty RegPacket element with the ID; receivers use it to refresh this
                    // sender's last-heard time.
                    mcastSendSocket.SendTo(Encoding.ASCII.GetBytes(GetRValue()), RemoteEP);
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine("\n" + exp.ToString());
            }
        }

        public string GetRValue()
        {
            // Example: with ID 2, Start_RNo 100 and R100 changed to 7, the result is <RegPacket
            // ID="2"><R N="100" V="7"/></RegPacket>.
            string sBroadStock = "<RegPacket ID=\"" + NetID.ToString() + "\">";
            for (int ReadNo = Start_RNo; ReadNo < (Start_RNo + R_Length); ++ReadNo)
            {
                if (RValueBackup[ReadNo - Start_RNo] != Cnc.PLC.RRegister[ReadNo])
                {
                    sBroadStock = sBroadStock + "<R N=\"" + ReadNo.ToString() + "\" V=\"" + Cnc.PLC.RRegister[ReadNo].ToString() + "\"/>";
                    // Updating the backup while the string is built means each change is reported
                    // once; a lost datagram is not repeated until that register changes again.
                    RValueBackup[ReadNo - Start_RNo] = Cnc.PLC.RRegister[ReadNo];
                }
            }
            sBroadStock += "</RegPacket>";
            return sBroadStock;
        }
    }

    public class CncPLCNetworkReceive
    {
        int NetID;
        int Start_RNo;
        int R_Length;

        # region Multicast定 variables宣告
        private IPAddress mcastAddress;
        private int mcastReceivePort;
        private Socket mcastReceiveSocket;
        private MulticastOption mcastOption;
        /// <summary>
        /// Last time, in ticks, a packet was heard from each network ID 0 to 31. Seeding it with
        /// the construction time gives every ID 0.3 s before it can be flagged as timed out.
        /// </summary>
        private long[] NetIDTime = new long[32];
        /// <summary>
        /// Single receive buffer; each receive is started only after the previous one has completed
        /// or failed, so one datagram is decoded before the next can overwrite it.
        /// </summary>
        private byte[] bytes = new byte[60000];
        #endregion

        public CncPLCNetworkReceive(int ID, int S_No, int Length, IPAddress BroadAddress, int usePort, string LocalIP)
        {
            NetID = ID;
            Start_RNo = S_No;
            R_Length = Length;
            mcastReceivePort = usePort;
            mcastAddress = BroadAddress;

            for (int i = 0; i < 32; i++)
            {
                NetIDTime[i] = DateTime.Now.Ticks;
            }
            StartMulticast(LocalIP);
        }

        ~CncPLCNetworkReceive()
        {
            if (mcastReceiveSocket != null) return;
        }

        #region Multicast定 functions
        /// <summary>
        /// 初始化multicastSocket物件，綁定區域Port，設定Socket選項為加入廣播群組
        /// </summary>
        public void StartMulticast(string LocalIP)
        {
            try
            {
                // 建立multicastSocket物件
                mcastReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // 建立區域IP物件給綁定Port與設定Socket選項使用
                IPAddress localIP = IPAddress.Parse(LocalIP);
                // Binds to the shared group port on the local address, which the sender targets.
                EndPoint localEP = new IPEndPoint(localIP, mcastReceivePort);

                // 綁定Port
                mcastReceiveSocket.Bind(localEP);

                // 初始化IPMulticastRequest物件
                mcastOption = new MulticastOption(mcastAddress, localIP);

                // 設定Socket選項為加入廣播群組
                mcastReceiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Bit ID of R512 marks a sender as heard and bit ID of R513 marks it as timed out; each
        /// call sets one and clears the other. Example: ID 3 timing out clears 0x8 in R512 and sets
        /// 0x8 in R513.
        /// </summary>
        private void StatusUpdate(int ID, bool timeout)
        {
            int timeout_status = Cnc.PLC.RRegister[512];
            int err_status = Cnc.PLC.RRegister[513];
            // IDs reaching here are 0 to 31 (PutRValue rejects others and the scan uses 1 to 30),
            // so each ID maps to its own bit.
            int bit_values = (1 << ID);
            if (timeout)
            {
                timeout_status = timeout_status & (~bit_values);
                err_status = err_status | bit_values;
            }
            else
            {
                err_status = err_status & (~bit_values);
                timeout_status = timeout_status | bit_values;
            }
            Cnc.PLC.RRegister[512] = timeout_status;
            Cnc.PLC.RRegister[513] = err_status;
        }

        public void ReceiveTimer_Tick(object sender)
        {
            // Only IDs 1 to 30 are scanned; IDs 0 and 31 are never flagged as timed out here.
            for (int i = 1; i < 31; i++)
            {
                long dt_span = DateTime.Now.Ticks - NetIDTime[i];
                // 3,000,000 ticks of 100 ns is 0.3 s, three of the sender's 100 ms periods; a
                // silent ID is flagged again on every tick until a packet arrives.
                if (dt_span > 3000000)
                {
                    StatusUpdate(i, true);
                }
            }
        }

        public void ReceiveBroadcastMessages()
        {
            IPEndPoint anyEP = new IPEndPoint(mcastAddress, mcastReceivePort);
            EndPoint remoteEP = (EndPoint)new IPEndPoint(IPAddress.Any, 0);
            try
            {
                // With a zero ID no receive is started, so ReceiveData never runs.
                if (NetID != 0)
                    mcastReceiveSocket.BeginReceiveFrom(bytes, 0, 60000, SocketFlags.None, ref remoteEP, new AsyncCallback(ReceiveData), mcastReceiveSocket);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }

        private void ReceiveData(IAsyncResult iar)
        {
            try
            {
                IPEndPoint anyEP = new IPEndPoint(mcastAddress, mcastReceivePort);
                IPEndPoint senderEP = new IPEndPoint(IPAddress.Any, 0);
                EndPoint irRemoteEP = (EndPoint)senderEP;
                Socket remote = (Socket)iar.AsyncState;
                // recv bytes of the shared buffer hold one datagram; it is decoded as ASCII and
                // applied before the next receive is started.
                int recv = remote.EndReceiveFrom(iar, ref irRemoteEP);
                string recData = "";
                recData = Encoding.ASCII.GetString(bytes, 0, recv);
                PutRValue(recData);
                EndPoint remoteEP = (EndPoint)new IPEndPoint(IPAddress.Any, 0);
                if (this != null)
                    mcastReceiveSocket.BeginReceiveFrom(bytes, 0, 60000, SocketFlags.None, ref remoteEP, new AsyncCallback(ReceiveData), mcastReceiveSocket);
            }
            catch
            {
                // Any failure while receiving or parsing restarts the loop, so one bad packet does
                // not end reception.
                ReceiveBroadcastMessages();
            }
        }

        /// <summary>
        /// Applies one RegPacket. The ID attribute refreshes that sender's last-heard time, and
        /// each R element with N above 0 writes V into R register N. A packet with this node's own
        /// ID, or with an ID outside 0 to 31, stops before any register is written.
        /// </summary>
        public void PutRValue(string XmlString)
        {
            if (string.IsNullOrEmpty(XmlString))
                return;

            XmlTextReader reader = new XmlTextReader(new StringReader(XmlString));
            // Clearing the resolver keeps the reader from fetching external DTDs or entities named
            // in a packet.
            reader.XmlResolver = null;
            int _ID, _N, _V;
            // _ID stays 0 when no ID attribute is found, so the final update then refreshes ID 0.
            _ID = 0;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "RegPacket")
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "ID")
                                {
                                    _ID = Utility.FastIntParse(reader.Value);
                                    if (_ID < 0 || _ID >= NetIDTime.Length)
                                    {
                                        reader.Close();
                                        return;
                                    }
                                    NetIDTime[_ID] = DateTime.Now.Ticks;
                                    // This node's own ID only marks itself as heard; its register
                                    // values are not written back.
                                    if (_ID == NetID)
                                    {
                                        StatusUpdate(_ID, false);
                                        reader.Close();
                                        return;
                                    }
                                }
                            }
                        }
                        if (reader.Name == "R")
                        {
                            _N = 0;
                            _V = 0;
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "N") _N = Utility.FastIntParse(reader.Value);
                                if (reader.Name == "V") _V = Utility.FastIntParse(reader.Value);
                            }
                            // N and V default to 0 when missing, so an R element without N is
                            // skipped.
                            if (_N > 0)
                                Cnc.PLC.RRegister[_N] = _V;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "RegPacket")
                        {
                            // Closing the reader at the closing RegPacket makes the next Read
                            // return false, ending the loop.
                            reader.Close();
                            break;
                        }
                        break;
                }
            }
            reader.Close();
            // After all elements are applied, the sender is refreshed and marked as heard.
            NetIDTime[_ID] = DateTime.Now.Ticks;
            StatusUpdate(_ID, false);
        }
    }
}
