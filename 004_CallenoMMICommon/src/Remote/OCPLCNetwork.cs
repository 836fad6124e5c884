/*
 * Builds one node of a register-sharing network between controllers. ID 1 acts as the server and
 * every higher ID as a client. Each node owns a window of Length registers starting at Address
 * inside a 4096-entry register array. A client broadcasts its ID, address and length over UDP once
 * per second and listens on TCP; the server connects back and then drives the collect, send and
 * ready-status rounds over that link. OCPLCNet picks the role from the ID and forwards register
 * reads, writes and status queries to it, while OCPLCNetwork starts it from three Cnc.Param
 * values.
 */
namespace Calleno.MMICommon.Remote
{
    public class OCPLCNetwork
    {
        private int NetID;
        private int Start_RNo;
        private int R_Length;
        private OCPLCNet m_Node;

        /// <summary>
        /// Starts the node at once from the stored parameters. An ID below 1 leaves OCPLCNet
        /// without a node, so Close and every accessor then do nothing.
        /// </summary>
        public OCPLCNetwork()
        {
			// 1: Server  2~32: Client
            NetID = Calleno.OpenCNC.Cnc.Param[3236]; 
            Start_RNo = Calleno.OpenCNC.Cnc.Param[3237];
            R_Length = Calleno.OpenCNC.Cnc.Param[3238];

            m_Node = new OCPLCNet();
            m_Node.Setup(NetID, Start_RNo, R_Length, true);
        }

        public void Close() { m_Node.Close(); }
    }

    /// <summary>
    /// Base state shared by server and client: the ID, the register window, a 4096-entry register
    /// array covering every ID's window, and a ready bitmask with one bit per ID.
    /// </summary>
    internal class OCNode
    {
        /// <summary>
        /// m_nMax_Client caps how many clients the server admits. m_nMax_ID bounds IDs to 0..31 as
        /// array indices and mask bits. Clients listen for TCP on m_nPort and broadcast on UDP
        /// m_nBoardcastPort. m_nTimeOutInterval is both the broadcast period and the server's wait
        /// per phase.
        /// </summary>
        protected const int m_nMax_Client = 30;
        protected const int m_nMax_ID = 32;
        protected const int m_nPort = 3333;
        protected const int m_nBoardcastPort = 33333;
        protected const int m_nTimeOutInterval = 1000; // 1000 ms

        /// <summary>
        /// Holds 20480 bytes. The client reads every packet into this one buffer, while the server
        /// only takes its length for its own per-read buffers.
        /// </summary>
        protected byte[] m_Buffer = new byte[0x5000];

        protected byte m_nID;
        protected ushort m_nAddress;
        protected ushort m_nLength;

        protected int[] m_PLC_R;
        /// <summary>
        /// Last values sent from this node's window, compared with m_PLC_R to find changed
        /// registers; slot i mirrors register m_nAddress + i.
        /// </summary>
        protected int[] m_nData;

        /// <summary>
        /// While true, the next collect sends the whole window instead of only changed registers;
        /// it is set again whenever a peer connects or drops.
        /// </summary>
        protected bool m_bBootTime = true;
        protected bool m_bShutdown;

        /// <summary>
        /// Bit n set means ID n answered in the last round; it starts with only this node's own
        /// bit.
        /// </summary>
        protected uint m_nReadySatus;

        protected OCNode(byte nID, ushort nAddress, ushort nLength)
        {
            m_nID = nID;
            m_nAddress = nAddress;
            m_nLength = nLength;
            m_nData = new int[nLength];
            // Always 4096 registers whatever the window, so m_nAddress + m_nLength must stay
            // within 4096 for the window loops to stay in range.
            m_PLC_R = new int[1 << 12];

            // For ID 3 this gives 0x8. C# masks a uint shift count to five bits, so an ID of 32
            // would give bit 0.
            m_nReadySatus = 1u << nID;
        }

        internal byte ID { get { return m_nID; } }
        internal ushort Address { get { return m_nAddress; } }
        internal ushort Length { get { return m_nLength; } }

        /// <summary>
        /// Gives raw access to any register, not only this node's window; indexes outside 0..4095
        /// throw IndexOutOfRangeException.
        /// </summary>
        internal int this[int nIndex]
        {
            get { return m_PLC_R[nIndex]; }
            set { m_PLC_R[nIndex] = value; }
        }

        internal virtual void Close() { m_bShutdown = true; }

        internal uint ReadyStatus() { return m_nReadySatus; }

        /// <summary>
        /// Reports every ID bit that is not ready, with bit 0 always cleared. Example: ready
        /// 0x0000000E (IDs 1 to 3) gives 0xFFFFFFF0, flagging IDs 4 to 31.
        /// </summary>
        internal uint TimeOutStatus() { return ~m_nReadySatus & 0xFFFFFFFE; }
    }

    #region CLIENT

    /// <summary>
    /// Client role. It advertises itself by UDP broadcast until the server connects to its TCP
    /// listen socket. It then answers the server's collect, send and ready-status requests on that
    /// one connection, and goes back to broadcasting when the connection drops.
    /// </summary>
    internal class OCClient : OCNode
    {
        private byte[] m_BoardcastData;
        private System.Threading.Timer m_BoardcastTimer;
        private System.Threading.TimerCallback m_BoardcastTimerDelegate;
        private System.Net.Sockets.Socket m_BoardcastSocket;
        private System.Net.Sockets.Socket m_ListenSocket;
        private System.Net.IPEndPoint m_BoardcastIP;

        private System.Threading.Timer m_ConnectTimer;
        private System.Threading.TimerCallback m_ConnectTimerDelegate;

        private long m_ReceiveTimeTick;

        private string m_ClientIP = "";
        /// <summary>
        /// Set by the broadcast timer when SendTo throws, and cleared on a successful send or on
        /// connect; the connect tester reads it.
        /// </summary>
        private bool m_bNetworkError;
        private bool m_bConnected;

        internal OCClient(byte nID, ushort nAddress, ushort nLength)
            : base(nID, nAddress, nLength)
        {
            SetupListen();
            SetupBoardcast();
            SetupConnectTester();
        }

        /// <summary>
        /// Same start-up as the other constructor, but the listen address is resolved from IP
        /// instead of the local host name.
        /// </summary>
        internal OCClient(byte nID, ushort nAddress, ushort nLength, bool CNCMode, string IP)
            : base(nID, nAddress, nLength)
        {
            m_ClientIP = IP;
            SetupListen();
            SetupBoardcast();
            SetupConnectTester();
        }

        ~OCClient() { Close(); }

        /// <summary>
        /// Marks the node shut down, then stops the broadcast timer and closes the UDP socket.
        /// </summary>
        internal override void Close()
        {
            base.Close();
            if (m_BoardcastTimer != null) m_BoardcastTimer.Dispose();
            if (m_BoardcastSocket != null) m_BoardcastSocket.Close();
        }

        private void SetupBoardcast()
        {
            OCPDU PDU = new OCPDU();
            PDU.FunctionCode = OCPDU.EFunctionCode.Infomation;
            PDU.ID = m_nID;
            PDU.Address = m_nAddress;
            PDU.Length = m_nLength;
            m_BoardcastData = PDU.GetBytes();

            m_BoardcastSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            m_BoardcastIP = new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, m_nBoardcastPort);
            m_BoardcastSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, 1);
            SetupBoardcastTimer();
        }

        /// <summary>
        /// Replaces any running timer so only one broadcast loop is active; the first send is
        /// immediate and then repeats every 1000 ms.
        /// </summary>
        private void SetupBoardcastTimer()
        {
            if (m_BoardcastTimer != null) m_BoardcastTimer.Dispose();
            m_BoardcastTimerDelegate = new System.Threading.TimerCallback(BoardcastTimer_Tick);
            m_BoardcastTimer = new System.Threading.Timer(m_BoardcastTimerDelegate, null, 0, m_nTimeOutInterval);
        }
        private void BoardcastTimer_Tick(object sender)
        {
            try
            {
                // A failed send only raises the error flag; the ready mask is reset by the connect
                // tester, not here.
                m_BoardcastSocket.SendTo(m_BoardcastData, m_BoardcastIP);
                m_bNetworkError = false;
            }
            catch { m_bNetworkError = true; }
        }

        /// <summary>
        /// Binds a TCP socket to the first address of the host entry on m_nPort and waits for the
        /// server to connect. The entry comes from the local host name, or from m_ClientIP when one
        /// was given.
        /// </summary>
        private void SetupListen()
        {
            //Setup ListenSocket
            System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            System.Net.IPAddress[] ipAddress = hostEntry.AddressList;

            #region WindowsXP
            if (m_ClientIP.Length == 0)
            {
                hostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            }
            else
            {
                hostEntry = System.Net.Dns.GetHostByAddress(m_ClientIP);
            }
            ipAddress = hostEntry.AddressList;
            #endregion

            if (ipAddress == null || ipAddress.Length < 1)
            {
                new System.Exception("Local IP Address not correct!");
            }

            m_ListenSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            m_ListenSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug, 1);
            try
            {
                m_ListenSocket.Bind(new System.Net.IPEndPoint(ipAddress[0], m_nPort));
                m_ListenSocket.Listen(10);
                // Only one accept is pending at a time; it is armed again in OnReceivedData after
                // the connection closes.
                m_ListenSocket.BeginAccept(new System.AsyncCallback(OnConnectRequest), m_ListenSocket);
            }
            catch { }
        }

        /// <summary>
        /// Every 60 ms, while broadcasts are failing, resets the ready mask to this node's own bit,
        /// so TimeOutStatus then flags every other ID.
        /// </summary>
        private void SetupConnectTester()
        {
            m_ConnectTimerDelegate = new System.Threading.TimerCallback(m_ConnectTimer_Tick);
            m_ConnectTimer = new System.Threading.Timer(m_ConnectTimerDelegate, null, 0, 60);
        }
        private void m_ConnectTimer_Tick(object sender)
        {
            if (m_bNetworkError)
            {
                m_nReadySatus = 1U << m_nID;
            }
        }

        /// <summary>
        /// Runs on a socket callback thread once the server connects. Broadcasting stops because
        /// the server now knows this client, and the accepted socket starts the receive loop.
        /// </summary>
        private void OnConnectRequest(System.IAsyncResult ar)
        {
            //When server connected
            m_BoardcastTimer.Dispose();

            m_bNetworkError = false;
            m_bConnected = true;

            System.Net.Sockets.Socket sockConnected = (System.Net.Sockets.Socket)ar.AsyncState;
            WaitRecieve(sockConnected.EndAccept(ar));
        }

        /// <summary>
        /// Every receive fills the shared m_Buffer from offset 0. A packet must therefore be
        /// processed before the next receive is posted, which is the order OnReceivedData keeps.
        /// </summary>
        private void WaitRecieve(System.Net.Sockets.Socket sock)
        {
            System.AsyncCallback recieveData = new System.AsyncCallback(OnReceivedData);
            sock.BeginReceive(m_Buffer, 0, m_Buffer.Length, System.Net.Sockets.SocketFlags.None, recieveData, sock);
        }

        private void OnReceivedData(System.IAsyncResult ar)
        {
            //If client reset, Server may get error message.
            //Because Server still hold the sockClient for ClientLeaveRequest.
            //Though Server resect client's resource, listen socket is not open, it can't receive any data.
            //After client Connect request, server will of course get ConnectRequest
            m_ReceiveTimeTick = System.DateTime.Now.Ticks;
            System.Net.Sockets.Socket sock = (System.Net.Sockets.Socket)ar.AsyncState;
            int nReadByte = 0;
            // An EndReceive exception leaves nReadByte at 0, so errors and an orderly close take
            // the same reset path.
            try
            {
                nReadByte = sock.EndReceive(ar);
            }
            catch { }

            if (nReadByte > 0)
            {
                ProcessData(sock, m_Buffer, nReadByte);
                WaitRecieve(sock);
            }
            else
            {
                //Client Close
                m_nData = new int[m_nLength];
                // Restores the state from before the first connection: a zeroed snapshot, a
                // full-window send on the next collect, only this node's ready bit, a fresh
                // accept, and broadcasting again.
                m_bBootTime = true;
                m_nReadySatus = 1u << m_nID;
                m_bConnected = false;
                m_ListenSocket.BeginAccept(new System.AsyncCallback(OnConnectRequest), m_ListenSocket);

                SetupBoardcastTimer();
                SetupBoardcast();
            }
        }

        /// <summary>
        /// Parses one received packet and replies on the same socket; the function code decides
        /// both the register work and the reply.
        /// </summary>
        private void ProcessData(System.Net.Sockets.Socket sock, byte[] Data, int nLength)
        {
            OCPDU PDU = OCPDU.Parse(Data, nLength);

            switch (PDU.FunctionCode)
            {
                case OCPDU.EFunctionCode.CollectData:
                    // The parsed request is reused as the reply, so its register count is emptied
                    // first. Example: window R100 to R102 with snapshot {5,6,7} and registers now
                    // {5,9,7} adds one entry (101, 9), and the snapshot becomes {5,9,7}.
                    PDU.RegisterCount = 0;
                    // The first collect after start-up or a reconnect sends the whole window, even
                    // where values equal the zeroed snapshot.
                    if (m_bBootTime)
                    {
                        m_bBootTime = false;
                        for (ushort i = 0; i < m_nLength; ++i)
                        {
                            m_nData[i] = m_PLC_R[i + m_nAddress];
                            PDU.PutRegister((ushort)(i + m_nAddress), m_PLC_R[i + m_nAddress]);
                        }
                    }
                    else
                    {
                        for (ushort i = 0; i < m_nLength; ++i)
                            if (m_nData[i] != m_PLC_R[i + m_nAddress])
                            {
                                m_nData[i] = m_PLC_R[i + m_nAddress];
                                PDU.PutRegister((ushort)(i + m_nAddress), m_PLC_R[i + m_nAddress]);
                            }
                    }
                    Data = PDU.GetBytes();
                    SendData(sock, Data, Data.Length);
                    break;

                case OCPDU.EFunctionCode.SendData:
                    for (int i = 0; i < PDU.RegisterCount; ++i)
                    {
                        // Addresses outside 0..4095 are skipped; the unsigned cast turns a
                        // negative address into a large value that fails the test.
                        if ((uint)PDU.DataAddress[i] < (uint)m_PLC_R.Length)
                            m_PLC_R[PDU.DataAddress[i]] = PDU.DataValue[i];
                    }

                    // The acknowledgement carries only the function code, ID and register count,
                    // not the values.
                    OCPDU SendPDU = new OCPDU();
                    SendPDU.FunctionCode = PDU.FunctionCode;
                    SendPDU.ID = PDU.ID;
                    SendPDU.RegisterCount = PDU.RegisterCount;

                    Data = SendPDU.GetBytes();
                    SendData(sock, Data, Data.Length);
                    break;
                case OCPDU.EFunctionCode.ReadyStatus:
                    // The server's combined ready mask replaces the local one, and the received
                    // bytes are sent back unchanged as the reply.
                    m_nReadySatus = PDU.ReadyStatus;

                    SendData(sock, Data, nLength);
                    break;
            }
        }

        /// <summary>
        /// Returns the number of bytes sent, or 0 when Send throws.
        /// </summary>
        private int SendData(System.Net.Sockets.Socket sock, byte[] Buffer, int nSize)
        {
            int nSendSize = 0;

            try
            {
                nSendSize = sock.Send(Buffer, nSize, System.Net.Sockets.SocketFlags.None);
            }
            catch
            { nSendSize = 0; }

            checkConnected(sock, nSendSize);

            return nSendSize;
        }

        private void checkConnected(System.Net.Sockets.Socket sock, int ReadByte)
        { }
    }

    #endregion CLIENT

    /// <summary>
    /// Public entry point that creates the role for an ID and forwards to it. While no node exists,
    /// every getter returns 0 and every write or Close does nothing.
    /// </summary>
    public class OCPLCNet
    {
        private OCNode m_Node;

        public OCPLCNet() { }
        ~OCPLCNet() { m_Node = null; }

        /// <summary>
        /// ID 1 makes a server, 2 and above a client, and below 1 nothing. The casts narrow the ID
        /// to a byte and the address and length to ushort, so out-of-range values wrap.
        /// </summary>
        public void Setup(int nID, int nAddress, int nLength)
        {
            if (nID < 1) return;
            if (nID == 1)
                m_Node = new OCServer((byte)nID, (ushort)nAddress, (ushort)nLength);
            else
                m_Node = new OCClient((byte)nID, (ushort)nAddress, (ushort)nLength);
        }
        public void Setup(int nID, int nAddress, int nLength, bool CNCMode)
        {
            if (nID < 1) return;
            if (nID == 1)
                m_Node = new OCServer((byte)nID, (ushort)nAddress, (ushort)nLength);
            else
                m_Node = new OCClient((byte)nID, (ushort)nAddress, (ushort)nLength);
        }

        /// <summary>
        /// Only this overload passes CNCMode and IP on to the client, which then resolves its
        /// listen address from IP.
        /// </summary>
        public void Setup(int nID, int nAddress, int nLength, bool CNCMode, string IP)
        {
            if (nID < 1) return;
            if (nID == 1)
                m_Node = new OCServer((byte)nID, (ushort)nAddress, (ushort)nLength);
            else
                m_Node = new OCClient((byte)nID, (ushort)nAddress, (ushort)nLength, CNCMode, IP);
        }

        public int ID()
        {
            if (m_Node != null) return m_Node.ID;
            return 0;
        }

        public int Address()
        {
            if (m_Node != null) return m_Node.Address;
            return 0;
        }

        public int Length()
        {
            if (m_Node != null) return m_Node.Length;
            return 0;
        }

        public int this[int nIndex]
        {
            get
            {
                if (m_Node != null) return m_Node[nIndex];
                return 0;
            }
            set
            { if (m_Node != null) m_Node[nIndex] = value; }
        }

        public void SetR(int nIndex, int Value)
        {
            if (m_Node != null)
                m_Node[nIndex] = Value;
        }

        public int GetR(int nIndex)
        {
            if (m_Node != null)
                return m_Node[nIndex];
            return 0;
        }

        public uint ReadyStatus()
        {
            if (m_Node != null) return m_Node.ReadyStatus();
            return 0U;
        }

        public uint TimeOutStatus()
        {
            if (m_Node != null) return m_Node.TimeOutStatus();
            return 0U;
        }

        public void Close()
        {
            if (m_Node != null) m_Node.Close();
        }
    }
}
