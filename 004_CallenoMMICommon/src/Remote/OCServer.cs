/*
 * Runs the server role. One thread listens for UDP broadcasts and opens a TCP connection back to
 * each new client, while a second thread cycles all connected clients through collect, send and
 * ready-status phases. Each cycle gathers every ID's changed registers into m_AllPDU. Each client
 * then receives the changes of all other IDs, and the server applies the clients' changes to its
 * own registers. Replies arrive on socket callback threads, which mark their ID done and may
 * advance m_ServerStatus; a phase waiting past 1000 ms marks missing IDs as timed out and moves
 * on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace Calleno.MMICommon.Remote
{
    internal class OCServer : OCNode
    {
        /// <summary>
        /// Per ID, true once that ID has answered the current collect or send. Index 0 is never
        /// checked, and IDs with no client stay true so they never hold up a phase.
        /// </summary>
        private bool[] m_bCollectState = new bool[m_nMax_ID];
        private bool[] m_bSendState = new bool[m_nMax_ID];
        private bool m_bServerOn = true;

        private Socket m_ReceiveSocket;
        private Thread m_ReceiveClientIPThread;
        private Thread m_ServerRoutineThread;
        private TcpClient m_client;

        private EServerStatus m_ServerStatus;
        /// <summary>
        /// Only ServerRoutine changes m_ClientList, and it does so under m_ListLock. The UDP thread
        /// stages additions in m_AddClientList, and CheckConnect stages removals in
        /// m_DelClientList.
        /// </summary>
        private List<OCClientService> m_ClientList = new List<OCClientService>(m_nMax_Client);
        private List<OCClientService> m_AddClientList = new List<OCClientService>(m_nMax_Client);
        private List<OCClientService> m_DelClientList = new List<OCClientService>(m_nMax_Client);

        /// <summary>
        /// Changed registers per ID for the current cycle. Slot 1 is the server's own, and all
        /// slots are cleared after each send phase.
        /// </summary>
        OCPDU[] m_AllPDU = new OCPDU[m_nMax_ID];
        /// <summary>
        /// Gathers ready and timeout bits through the cycle and is sent to every client at the end
        /// of it.
        /// </summary>
        OCPDU m_ReadyStatusPDU = new OCPDU();
        long m_RequestTimeTick;

        private int m_nClientNum;
        private readonly object m_ListLock = new object();

        internal OCServer(byte nID, ushort nAddress, ushort nLength)
            : base(nID, nAddress, nLength)
        {
            // Every ID starts out counted as done, so IDs that never connect do not block
            // CheckCollectState or CheckSendState.
            for (int i = 1; i < m_nMax_ID; ++i)
            { m_bCollectState[i] = true; m_bSendState[i] = true; }
            m_ReceiveClientIPThread = new Thread(SetupReceiveClientIP);
            m_ReceiveClientIPThread.Priority = ThreadPriority.AboveNormal;
            m_ReceiveClientIPThread.Start();

            m_ServerRoutineThread = new Thread(ServerRoutine);
            m_ServerRoutineThread.Priority = ThreadPriority.AboveNormal;
            m_ServerRoutineThread.Start();
        }

        ~OCServer() { Close(); }

        /// <summary>
        /// Clearing m_bServerOn ends the routine loop on its next pass. The UDP thread is aborted
        /// because it may be blocked in ReceiveFrom.
        /// </summary>
        internal override void Close()
        {
            base.Close();

            //Abort all thread
            m_bServerOn = false;
            m_ReceiveClientIPThread.Abort();
            m_ReceiveSocket.Close();
        }

        /// <summary>
        /// Blocks in ReceiveFrom for broadcasts of at most 128 bytes. For a valid Infomation packet
        /// from an ID with no live connection, and while fewer than 30 clients are counted, it
        /// connects by TCP to the sender's address. It then starts receiving and stages a client
        /// record for the routine thread.
        /// </summary>
        private void SetupReceiveClientIP()
        {
            //Receive Client IP
            m_ReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint recvIP = new IPEndPoint(IPAddress.Any, m_nBoardcastPort);
            m_ReceiveSocket.Bind(recvIP);
            EndPoint remote = recvIP;
            byte[] Buffer = new byte[128];

            while (m_bServerOn)
            {
                int ReceiveSize = m_ReceiveSocket.ReceiveFrom(Buffer, ref remote);
                OCPDU PDU = OCPDU.Parse(Buffer, ReceiveSize);

                // The cast to uint lets one comparison hold the ID to 0..31, the range of the
                // state arrays.
                if (PDU.FunctionCode == OCPDU.EFunctionCode.Infomation && (uint)PDU.ID < (uint)m_nMax_ID)
                {
                    if (!CheckConnect(PDU.ID) && m_nClientNum < m_nMax_Client)
                    {
                        string Ip = ((IPEndPoint)(remote)).Address.ToString();
                        Socket connected = Connect(Ip);
                        if (connected != null)
                        {
                            WaitRecieve(connected);
                            OCClientService client = new OCClientService(connected);
                            client.SetClient(PDU.ID, PDU.Address, PDU.Length);
                            lock (m_ListLock)
                            {
                                m_AddClientList.Add(client);
                                Interlocked.Increment(ref m_nClientNum);
                            }
                            // A new client needs the server's whole window, so the next collect
                            // sends all of it.
                            m_bBootTime = true;

                            // Only the first client starts the cycle; later clients join a cycle
                            // already running.
                            if (m_ServerStatus == EServerStatus.None)
                                m_ServerStatus = EServerStatus.CollectData;
                        }
                    }
                }
            }
            m_ReceiveSocket.Close();
        }


        /// <summary>
        /// Returns true when the ID has a live connection. A dead entry is dropped from the add
        /// list or queued for removal from the main list, and false lets the caller connect again.
        /// Each loop returns right after changing a list, so its enumerator is never advanced
        /// afterwards.
        /// </summary>
        private bool CheckConnect(int nID)
        {
            lock (m_ListLock)
            {
            foreach (OCClientService Client in m_AddClientList)
                if (Client.ID == nID)
                {
                    if (Client.Connected)
                        return true;
                    else
                    {
                        m_AddClientList.Remove(Client);
                        return false;
                    }
                }
            foreach (OCClientService Client in m_ClientList)
                if (Client.ID == nID)
                {
                    if (Client.Connected)
                        return true;
                    else
                    {
                        m_DelClientList.Add(Client);
                        return false;
                    }
                }
            return false;
            }
        }

        /// <summary>
        /// Each receive gets its own buffer, passed with the socket as state, because several
        /// client sockets receive at the same time.
        /// </summary>
        private void WaitRecieve(Socket sock)
        {
            AsyncCallback recieveData = new AsyncCallback(OnReceivedData);
            byte[] buffer = new byte[m_Buffer.Length];
            sock.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, recieveData, new object[] { sock, buffer });
        }

        private void OnReceivedData(IAsyncResult ar)
        {
            object[] state = (object[])ar.AsyncState;
            Socket sock = (Socket)state[0];
            byte[] buffer = (byte[])state[1];
            int ReceiveLength = 0;
            try
            {
                ReceiveLength = sock.EndReceive(ar);
            }
            catch { }

            if (ReceiveLength > 0)
            {
                ProcessData(buffer, ReceiveLength);
                WaitRecieve(sock);
            }
            else//Client Close
            {
                // A zero-length read or a receive error marks that client disconnected.
                // CheckConnect queues it for removal when its ID broadcasts again.
                lock (m_ListLock)
                {
                    foreach (OCClientService client in m_ClientList)
                        if (client.Sock == sock)
                            client.Connected = false;
                }
                sock.Close();
                Interlocked.Decrement(ref m_nClientNum);

                // Forces a full-window send on the next collect.
                m_bBootTime = true;
            }
        }

        /// <summary>
        /// IDs of 32 or more are dropped before they index the state arrays. Collect replies are
        /// stored as that ID's changes, while send replies serve only as acknowledgements.
        /// </summary>
        private void ProcessData(byte[] Data, int nDataLength)
        {
            OCPDU PDU = OCPDU.Parse(Data, nDataLength);
            if ((uint)PDU.ID >= (uint)m_nMax_ID)
                return;

            switch (PDU.FunctionCode)
            {
                case OCPDU.EFunctionCode.CollectData:
                    m_AllPDU[PDU.ID] = PDU;
                    m_bCollectState[PDU.ID] = true;
                    m_ReadyStatusPDU.SetReadyStatus(PDU.ID, true);

                    // This may advance WaitCollectData to SendData from the callback thread, ahead
                    // of the routine's timeout check.
                    CheckCollectState();
                    break;
                case OCPDU.EFunctionCode.SendData:
                    m_bSendState[PDU.ID] = true;
                    m_ReadyStatusPDU.SetReadyStatus(PDU.ID, true);

                    CheckSendState();
                    break;
            }
        }

        /// <summary>
        /// Advances only when every ID from 1 to 31 is done and the routine is in the waiting
        /// phase. It is called from reply callbacks and from the routine right after the requests
        /// go out.
        /// </summary>
        private void CheckCollectState()
        {
            for (int i = 1; i < m_nMax_ID; ++i)
                if (m_bCollectState[i] != true)
                    return;
            if (m_ServerStatus == EServerStatus.WaitCollectData)
                m_ServerStatus = EServerStatus.SendData;
        }

        private void CheckSendState()
        {
            for (int i = 1; i < m_nMax_ID; ++i)
                if (m_bSendState[i] != true)
                { return; }
            if (m_ServerStatus == EServerStatus.WaitSendData)
                m_ServerStatus = EServerStatus.SendReadyStatus;
        }

        #region Connect
        /// <summary>
        /// Blocking TCP connect to the client's listen port; on failure it shows a message box and
        /// returns null. m_client is replaced on each call, while the caller keeps the returned
        /// socket.
        /// </summary>
        internal Socket Connect(string ClientIP)
        {
            m_client = new TcpClient();
            m_client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
            try
            { m_client.Connect(ClientIP, m_nPort); }
            catch
            { ShowMessageBox.Show("Connect error! Please check client IP address."); }

            if (m_client.Client.Connected)
                return m_client.Client;

            return null;
        }
        #endregion Connect

        #region ServerPackage

        /// <summary>
        /// Loop of the routine thread. Each pass first merges staged additions and removals, then
        /// runs one step of the phase machine. With no clients it sleeps 100 ms, and the waiting
        /// phases sleep 1 ms between checks.
        /// </summary>
        internal void ServerRoutine()
        {

            while (m_bServerOn)
            {

                lock (m_ListLock)
                {
                if (m_AddClientList.Count > 0)
                {
                    foreach (OCClientService client in m_AddClientList)
                        m_ClientList.Add(client);
                    m_AddClientList.Clear();
                }
                if (m_DelClientList.Count > 0)
                {
                    foreach (OCClientService client in m_DelClientList)
                        m_ClientList.Remove(client);
                    m_DelClientList.Clear();
                }
                }

                if (m_ClientList.Count > 0)
                {
                    switch (m_ServerStatus)
                    {
                        case EServerStatus.CollectData:
                            m_RequestTimeTick = System.DateTime.Now.Ticks;
                            // The server's own slot stays pending while its data is gathered, then
                            // is set done so CheckCollectState can pass.
                            m_bCollectState[1] = false;

                            foreach (OCClientService client in m_ClientList)
                            {
                                // A reply can arrive on a callback thread before Collect returns.
                                // Clearing the flag after the call could wipe out that reply and
                                // stall the phase until the timeout.
                                m_bCollectState[client.ID] = false;// must be set before Collect
                                client.Collect(); }
                            m_AllPDU[1] = CollectMyDirtyData();

                            m_bCollectState[1] = true;
                            m_ServerStatus = EServerStatus.WaitCollectData;
                            // Checks at once in case every reply has already come in.
                            CheckCollectState();
                            break;

                        case EServerStatus.WaitCollectData:
                            System.TimeSpan tSpan;
                            // Ticks are 100 ns units. For example, 12,000,000 ticks is 1200 ms,
                            // past the 1000 ms limit, so clients still pending are marked timed
                            // out and counted as done.
                            tSpan = new System.TimeSpan(System.DateTime.Now.Ticks - m_RequestTimeTick);
                            if (tSpan.TotalMilliseconds > m_nTimeOutInterval)
                            {
                                foreach (OCClientService client in m_ClientList)
                                {
                                    if (!m_bCollectState[client.ID])
                                    {
                                        m_bCollectState[client.ID] = true;
                                        m_ReadyStatusPDU.SetTimeOutStatus(client.ID, true);
                                    }
                                }
                                m_ServerStatus = EServerStatus.SendData;
                            }
                            else System.Threading.Thread.Sleep(1);
                            break;

                        case EServerStatus.SendData:
                            m_RequestTimeTick = System.DateTime.Now.Ticks;
                            m_bSendState[1] = false;

                            foreach (OCClientService client in m_ClientList)
                            {
                                m_bSendState[client.ID] = false;// must be set before SendData
                                // Each client gets every other ID's changes, including the
                                // server's slot 1, but not its own.
                                client.SendData(m_AllPDU);
                            }
                            // The server applies the clients' changes from slot 2 upward, skipping
                            // its own slot.
                            UpdateDirtyDataToMe(m_AllPDU);

                            m_bSendState[1] = true;
                            m_ServerStatus = EServerStatus.WaitSendData;
                            CheckSendState();

                            // Clearing the slots keeps a client that misses the next collect from
                            // having old values sent again.
                            for (int i = 1; i < m_nMax_ID; ++i)
                                m_AllPDU[i] = null;
                            break;

                        case EServerStatus.WaitSendData:
                            tSpan = new System.TimeSpan(System.DateTime.Now.Ticks - m_RequestTimeTick);
                            if (tSpan.TotalMilliseconds > m_nTimeOutInterval)
                            {
                                foreach (OCClientService client in m_ClientList)
                                {
                                    if (!m_bSendState[client.ID])
                                    {
                                        m_bSendState[client.ID] = true;
                                        m_ReadyStatusPDU.SetTimeOutStatus(client.ID, true);
                                    }
                                }
                                m_ServerStatus = EServerStatus.SendReadyStatus;
                            }
                            else System.Threading.Thread.Sleep(1);
                            break;

                        case EServerStatus.SendReadyStatus:
                            // The phase is set back first, so the next pass starts a new collect.
                            // The server's own ready mask is taken from the combined status.
                            m_ServerStatus = EServerStatus.CollectData;
                            m_nReadySatus = m_ReadyStatusPDU.ReadyStatus;
                            foreach (OCClientService client in m_ClientList)
                                client.SendReadyStatus(m_ReadyStatusPDU);
                            break;
                    }
                }
                else System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Gathers the server's changed window registers into a SendData packet for slot 1, the
        /// same way a client answers a collect. The first call after boot or a client change sends
        /// the full window.
        /// </summary>
        private OCPDU CollectMyDirtyData()
        {
            OCPDU PDU = new OCPDU();
            PDU.ID = 1;
            PDU.FunctionCode = OCPDU.EFunctionCode.SendData;
            m_ReadyStatusPDU.SetReadyStatus(PDU.ID, true);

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
            PDU.TransToArray();
            return PDU;
        }

        /// <summary>
        /// Writes every other ID's changes into the server's registers, skipping addresses outside
        /// 0..4095.
        /// </summary>
        private void UpdateDirtyDataToMe(OCPDU[] AllPDU)
        {
            m_ReadyStatusPDU.SetReadyStatus(1, true);

            for (int i = 2; i < m_nMax_ID; ++i)
                if (AllPDU[i] != null)
                    for (int a = 0; a < AllPDU[i].RegisterCount; ++a)
                        if ((uint)AllPDU[i].DataAddress[a] < (uint)m_PLC_R.Length)
                            m_PLC_R[AllPDU[i].DataAddress[a]] = AllPDU[i].DataValue[a];
        }

        #endregion ServerPackage

        /// <summary>
        /// The cycle runs CollectData, WaitCollectData, SendData, WaitSendData, SendReadyStatus and
        /// then CollectData again; None holds until the first client is staged.
        /// </summary>
        private enum EServerStatus
        {
            None = 0,
            CollectData = 1,
            WaitCollectData = 2,

            SendData = 3,
            WaitSendData = 4,
            SendReadyStatus = 5
        }

        // Client在Server端的資料結構.
        internal class OCClientService
        {
            private byte m_nID;
            private ushort m_nAddress;
            private ushort m_nLength;

            private Socket m_Connection;
            /// <summary>
            /// Cleared by the receive callback or by Close; while it is false, the request methods
            /// return without sending.
            /// </summary>
            public bool Connected;

            internal OCClientService(Socket Connection)
            {
                m_Connection = Connection;
                Connected = true;
            }

            ~OCClientService() { Close(); }

            internal void SetClient(byte nID, ushort nAddress, ushort nLength)
            {
                m_nID = nID;
                m_nAddress = nAddress;
                m_nLength = nLength;
            }

            internal byte ID { get { return m_nID; } }
            internal Socket Sock { get { return m_Connection; } }

            internal void Close() { m_Connection.Close(); m_Connection = null; Connected = false; }

            internal string GetIP()
            {
                // Remote end point as address-and-port text.
                return m_Connection.RemoteEndPoint.ToString();
            }

            #region DataPackage
            /// <summary>
            /// Returns the number of bytes sent, or 0 when Send throws.
            /// </summary>
            private int SendData(byte[] Buffer, int nSize)
            {
                int nSendSize = 0;

                try { nSendSize = m_Connection.Send(Buffer, nSize, SocketFlags.None); }
                catch { nSendSize = 0; }

                return nSendSize;
            }

            internal void Collect()
            {
                if (!Connected) return;
                OCPDU PDU = new OCPDU();
                PDU.FunctionCode = OCPDU.EFunctionCode.CollectData;
                PDU.ID = m_nID;
                PDU.isRequestPackage = true;
                byte[] Data = PDU.GetBytes();
                SendData(Data, Data.Length);
            }

            /// <summary>
            /// Merges the register changes from the other IDs' slots into one packet, calling
            /// PutRegister for each in ascending ID order.
            /// </summary>
            internal void SendData(OCPDU[] AllPDU)
            {
                if (!Connected) return;
                OCPDU PDU = new OCPDU();
                PDU.FunctionCode = OCPDU.EFunctionCode.SendData;
                PDU.ID = m_nID;
                PDU.isRequestPackage = true;

                for (int p = 1; p < m_nMax_ID; ++p) // p: partner
                    if (p != m_nID)
                        if (AllPDU[p] != null)
                            for (int a = 0; a < AllPDU[p].RegisterCount; ++a)
                                PDU.PutRegister(AllPDU[p].DataAddress[a], AllPDU[p].DataValue[a]);
                byte[] Data = PDU.GetBytes();
                SendData(Data, Data.Length);
            }

            /// <summary>
            /// Reuses the shared status packet, setting its function code and this client's ID
            /// before serializing, so each client gets the same bits under its own ID.
            /// </summary>
            internal void SendReadyStatus(OCPDU PDU)
            {
                if (!Connected) return;
                PDU.FunctionCode = OCPDU.EFunctionCode.ReadyStatus;
                PDU.ID = m_nID;
                PDU.isRequestPackage = true;
                byte[] Data;
                Data = PDU.GetBytes();
                SendData(Data, Data.Length);
            }
            #endregion DataPackage
        }

    }
}
