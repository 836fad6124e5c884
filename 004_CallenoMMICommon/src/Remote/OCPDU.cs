/*
 * Builds and parses the byte frames of a register-exchange protocol: byte 0 is the function code,
 * byte 1 a station ID, then a body that depends on the function. Parse decodes a received buffer
 * into a new instance, filling Address and Length, the public DataAddress and DataValue arrays, or
 * ReadyStatus. To build a frame, a caller sets FunctionCode, ID and isRequestPackage, adds entries
 * with PutRegister and calls GetBytes; TransToArray copies the pending entries into the public
 * arrays. Multi-byte fields are low byte first, and each register entry is six bytes: a 2-byte
 * address, then a 4-byte value.
 */
using System;

namespace Calleno.MMICommon.Remote
{
    class OCPDU
    {
        public enum EPackType : int
        {
            Request = 0,
            Resopnse = 1,
            Error = 2,
        }
        
        public enum EFunctionCode : int
        {
            Infomation = 1,
            CollectData = 2,
            SendData = 3,
            ReadyStatus = 4,
            ErrorCode = 128
        }

        public EFunctionCode FunctionCode;
        /// <summary>
        /// Filled by Parse or TransToArray; GetBytes reads the pending lists, not these arrays.
        /// </summary>
        public ushort[] DataAddress;
        public int[] DataValue;
        /// <summary>
        /// Holds the last frame built by GetBytes; each call replaces it with a new array.
        /// </summary>
        private byte[] m_Data;
        private byte m_ID;
        private UInt16 m_Address;
        private UInt16 m_Length;
        private UInt16 m_RegisterCount;
        /// <summary>
        /// Chooses between the request and response layouts in GetBytes for CollectData and
        /// SendData.
        /// </summary>
        public bool isRequestPackage;
        /// <summary>
        /// One bit per station index, where a set bit means ready.
        /// </summary>
        public UInt32 ReadyStatus;

        public byte ID
        {
            get { return m_ID; }
            set
            {
                // IDs above 31 are stored as 0 instead of throwing, so a bad ID byte in Parse
                // yields ID 0.
                if (value > 31)
                {
                    m_ID = 0x0;
                    return;
                }
                m_ID = value;
            }
        }
        public UInt16 Address
        {
            get { return m_Address; }
            set
            {
                // Only 0x0400 to 0x0FFF is kept; any other value stores 0, which GetBytes treats
                // as no address and answers with a 2-byte Information frame.
                if (value < 0x0400 || value > 0x0FFF) { m_Address = 0x0; return; }
                m_Address = value;
            }
        }
        public UInt16 Length
        {
            get { return m_Length; }
            set
            {
                // The value < 0 test never holds for an unsigned value; anything above 0x0C00
                // (3072) is stored as 0.
                if (value < 0 || value > 0x0C00) { m_Length = 0x0; return; }
                m_Length = value;
            }
        }

        public UInt16 RegisterCount
        {
            get { return m_RegisterCount; }
            set
            {
                // Counts above 0x0C00 are stored as 0, so a parsed count field above 3072 leaves
                // RegisterCount 0 while Parse still decodes the entries the length implies.
                if (value < 0 || value > 0x0C00) { m_RegisterCount = 0x0; return; }
                m_RegisterCount = value;
            }
        }


        /// <summary>
        /// Pending entries for an outgoing frame; address i pairs with value i, and ClearData
        /// empties both.
        /// </summary>
        System.Collections.Generic.List<UInt16> m_tempDataAddress = new System.Collections.Generic.List<UInt16>();
        System.Collections.Generic.List<int> m_tempDataValue = new System.Collections.Generic.List<int>();

        public OCPDU()
        {

        }

        /// <summary>
        /// Length is the number of valid bytes in Buffer. The buffer must hold every byte the
        /// chosen layout indexes (6 for Information or ReadyStatus, at least 4 for SendData), or an
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        public static OCPDU Parse(byte[] Buffer, int Length)
        {
            if (Length < 2)
            {
                Exception e = new Exception("PDU size < 2");
            }

            OCPDU OCPDU = new OCPDU();
            // Any byte is cast to EFunctionCode; a code without a case below leaves only
            // FunctionCode and ID set.
            OCPDU.FunctionCode = (EFunctionCode)Buffer[0];
            OCPDU.ID = Buffer[1];
            switch (OCPDU.FunctionCode)
            {
                case EFunctionCode.Infomation:
                    // A 2-byte frame is an Information request with no body; anything longer is
                    // read as address (bytes 2 and 3) and length (bytes 4 and 5).
                    if (Length > 2)
                    {
                        OCPDU.Address = (UInt16)((Buffer[3] << 8) + (Buffer[2]));
                        OCPDU.Length = (UInt16)((Buffer[5] << 8) + (Buffer[4]));
                    }
                    break;
                case EFunctionCode.CollectData:
                    if (Length > 2)
                    {
                        OCPDU.RegisterCount = (UInt16)((Buffer[3] << 8) + (Buffer[2]));
                        // The entry count comes from the frame length, not the count field: a
                        // 16-byte frame gives (16 - 4) / 6 = 2 entries, and trailing bytes that do
                        // not fill an entry are ignored.
                        int nCount = (Length - 4) / 6;
                        if (nCount != OCPDU.RegisterCount)
                        {
                            Exception e = new Exception("RegisterCount incorrect!");
                        }
                        OCPDU.DataAddress = new UInt16[nCount];
                        OCPDU.DataValue = new int[nCount];
                        for (int i = 0; i < nCount; i++)
                        {
                            // Entry i starts at 4 + 6i with the address low byte first, and its
                            // value starts at 6 + 6i, also low byte first; for i = 1 the address
                            // is bytes 10 and 11 and the value bytes 12 to 15.
                            OCPDU.DataAddress[i] = (UInt16)((Buffer[4 + (i * 6) + 1] << 8) + (Buffer[4 + (i * 6)]));
                            UInt16 tempint16 = OCPDU.DataAddress[i];
                            // The top byte shifted by 24 sets the sign bit, so the four bytes
                            // rebuild the same signed int that GetBytes wrote.
                            OCPDU.DataValue[i] = (Buffer[6 + (i * 6) + 3] << 24) + (Buffer[6 + (i * 6) + 2] << 16) + (Buffer[6 + (i * 6) + 1] << 8) + (Buffer[6 + (i * 6)]);
                        }
                    }

                    break;
                case EFunctionCode.SendData:
                    // Unlike CollectData, the count field is read before the length check, so
                    // SendData needs at least 4 bytes; a 4-byte frame carries only the count and
                    // leaves the arrays null.
                    OCPDU.RegisterCount = (UInt16)((Buffer[3] << 8) + (Buffer[2]));
                    UInt16 b = OCPDU.RegisterCount;
                    if (Length > 4)
                    {
                        int nCount = (Length - 4) / 6;
                        if (nCount != OCPDU.RegisterCount)
                        {
                            Exception e = new Exception("RegisterCount incorrect!");
                        }
                        OCPDU.DataAddress = new UInt16[nCount];
                        OCPDU.DataValue = new int[nCount];
                        for (int i = 0; i < nCount; i++)
                        {
                            OCPDU.DataAddress[i] = (UInt16)((Buffer[4 + (i * 6) + 1] << 8) + (Buffer[4 + (i * 6)]));
                            UInt16 tempint16 = OCPDU.DataAddress[i];
                            OCPDU.DataValue[i] = (Buffer[6 + (i * 6) + 3] << 24) + (Buffer[6 + (i * 6) + 2] << 16) + (Buffer[6 + (i * 6) + 1] << 8) + (Buffer[6 + (i * 6)]);
                        }
                    }
                    break;
                case EFunctionCode.ReadyStatus:
                    // Bytes 2 to 5 form the status, low byte first; the uint casts keep the top
                    // byte from turning the sum negative.
                    OCPDU.ReadyStatus = ((uint)Buffer[5] << 24) + ((uint)Buffer[4] << 16) + ((uint)Buffer[3] << 8) + (Buffer[2]);
                    break;
            }
            return OCPDU;
        }

        //Return: RegisterCount
        public int PutRegister(UInt16 nAddress, int nValue)
        {
            if (nAddress > 0xfff)
            {
                Exception e = new Exception();
            }
            // Increments the backing field directly rather than the property, so the setter's
            // 0x0C00 cap does not apply here.
            m_RegisterCount++;
            m_tempDataAddress.Add(nAddress);
            m_tempDataValue.Add(nValue);
            return m_RegisterCount;
        }

        /// <summary>
        /// Resets the count together with the lists so a reused instance starts a fresh frame.
        /// </summary>
        public void ClearData()
        {
            m_RegisterCount = 0;
            m_tempDataAddress.Clear();
            m_tempDataValue.Clear();
        }

        /// <summary>
        /// Builds a new frame from FunctionCode, ID, the pending entries and isRequestPackage;
        /// bytes 0 and 1 are filled last, once the body buffer has been sized.
        /// </summary>
        public byte[] GetBytes()
        {
            switch (FunctionCode)
            {
                case EFunctionCode.Infomation:
                    // An unset or rejected Address (0) gives a bare 2-byte Information request;
                    // otherwise the 6-byte frame carries address and length.
                    if (this.Address > 0)
                    {
                        m_Data = new byte[2 + 2 + 2];
                        m_Data[2] = (byte)((Address & 0x00FF));
                        m_Data[3] = (byte)((Address & 0xFF00) >> 8);
                        m_Data[4] = (byte)((Length) & 0x00FF);
                        m_Data[5] = (byte)((Length & 0xFF00) >> 8);
                    }
                    else
                    {
                        m_Data = new byte[2];
                    }
                    break;
                case EFunctionCode.CollectData:
                    if (m_RegisterCount > 0)
                    {
                        // Example: one entry with address 0x0400 and value 5 gives 10 bytes: code
                        // 2, ID, count 01 00, address 00 04, value 05 00 00 00.
                        m_Data = new byte[2 + 2 + (m_RegisterCount * 6)];
                        m_Data[2] = (byte)((m_RegisterCount) & 0x00FF);
                        m_Data[3] = (byte)((m_RegisterCount & 0xFF00) >> 8);
                        int i = 0;
                        byte[] temp;
                        byte[] temp2;
                        foreach (UInt16 num in m_tempDataAddress)
                        {
                            // BitConverter uses the machine's byte order; on little-endian hosts
                            // this matches the low-byte-first order Parse reads.
                            temp = BitConverter.GetBytes(num);
                            m_Data[4 + (i * 6)] = temp[0];
                            m_Data[4 + (i * 6) + 1] = temp[1];
                            i++;
                        }
                        i = 0;
                        foreach (int num in m_tempDataValue)
                        {
                            temp2 = BitConverter.GetBytes(num);
                            m_Data[6 + (i * 6)] = temp2[0];
                            m_Data[6 + (i * 6) + 1] = temp2[1];
                            m_Data[6 + (i * 6) + 2] = temp2[2];
                            m_Data[6 + (i * 6) + 3] = temp2[3];
                            i++;
                        }
                    }
                    else if (isRequestPackage == true)
                    {
                        // An empty request is just code and ID, while an empty response below
                        // still carries a zero count so the receiver reads 0 entries.
                        m_Data = new byte[2];
                    }
                    else
                    {
                        m_Data = new byte[4];
                        m_Data[2] = 0;
                        m_Data[3] = 0;
                    }
                    break;
                case EFunctionCode.SendData:
                    // Only a request carries SendData entries; a response, or a request with no
                    // entries, is 4 bytes holding just the count.
                    if (m_RegisterCount > 0 && isRequestPackage == true)
                    {
                        m_Data = new byte[2 + 2 + (m_RegisterCount * 6)];
                        int i = 0;
                        byte[] temp;
                        byte[] temp2;
                        foreach (UInt16 num in m_tempDataAddress)
                        {
                            temp = BitConverter.GetBytes(num);
                            m_Data[4 + (i * 6)] = temp[0];
                            m_Data[4 + (i * 6) + 1] = temp[1];
                            i++;
                        }

                        i = 0;
                        foreach (int num in m_tempDataValue)
                        {
                            temp2 = BitConverter.GetBytes(num);
                            m_Data[6 + (i * 6)] = temp2[0];
                            m_Data[6 + (i * 6) + 1] = temp2[1];
                            m_Data[6 + (i * 6) + 2] = temp2[2];
                            m_Data[6 + (i * 6) + 3] = temp2[3];
                            i++;
                        }
                    }
                    else
                    {
                        m_Data = new byte[4];
                    }
                    // The count is written for both SendData layouts, after the buffer has been
                    // sized.
                    m_Data[2] = (byte)((m_RegisterCount) & 0x00FF);
                    m_Data[3] = (byte)((m_RegisterCount & 0xFF00) >> 8);
                    break;
                case EFunctionCode.ReadyStatus:
                    // A ReadyStatus frame always carries the 32-bit status after the header, 6
                    // bytes in all.
                    m_Data = new byte[2 + 4];
                    byte[] temp4 = BitConverter.GetBytes(ReadyStatus);
                    m_Data[2] = temp4[0];
                    m_Data[3] = temp4[1];
                    m_Data[4] = temp4[2];
                    m_Data[5] = temp4[3];
                    break;
            }
            m_Data[0] = (byte)FunctionCode;
            m_Data[1] = m_ID;
            return m_Data;
        }

        //Return DataBytes
        public byte[] GetDataBytes()
        {
            // This local hides the m_Data field, so the last frame from GetBytes is left
            // untouched; the result is null when no entries are pending.
            byte[] m_Data = null;
            if (m_RegisterCount > 0)
            {
                m_Data = new byte[(m_RegisterCount * 6)];
                int i = 0;
                byte[] temp;
                byte[] temp2;
                foreach (UInt16 num in m_tempDataAddress)
                {
                    temp = BitConverter.GetBytes(num);
                    // Same 6-byte entries as GetBytes but without the 4-byte header, so address i
                    // is at 6i and its value at 2 + 6i.
                    m_Data[(i * 6)] = temp[0];
                    m_Data[(i * 6) + 1] = temp[1];
                    i++;
                }

                i = 0;
                foreach (int num in m_tempDataValue)
                {
                    temp2 = BitConverter.GetBytes(num);
                    m_Data[2 + (i * 6)] = temp2[0];
                    m_Data[2 + (i * 6) + 1] = temp2[1];
                    m_Data[2 + (i * 6) + 2] = temp2[2];
                    m_Data[2 + (i * 6) + 3] = temp2[3];
                    i++;
                }
            }
            return m_Data;
        }

        public void TransToArray()
        {
            // Both arrays are sized by the address list; PutRegister and ClearData keep the two
            // lists the same length.
            DataAddress = new ushort[this.m_tempDataAddress.Count];
            DataValue = new int[this.m_tempDataAddress.Count];
            int i = 0;
            foreach (UInt16 num in m_tempDataAddress)
            {
                DataAddress[i] = num;
                i++;
            }
            i = 0;
            foreach (int num in m_tempDataValue)
            {
                DataValue[i] = num;
                i++;
            }
        }

        /*ReadyStatus PDU*/
        public bool GetReadyStatus(int nIndex)
        {
            // The uint and int operands widen to long, so index 31 still works: 1 << 31 becomes
            // 0xFFFFFFFF80000000, and ANDed with a status of 0x80000000 it gives 0x80000000, which
            // is above 0.
            if ((ReadyStatus & (1 << nIndex)) > 0) return true;
            else return false;
        }

        public void SetReadyStatus(int nIndex, bool Value)
        {
            if (Value == true)
            {
                // Shift counts on a 32-bit value are taken modulo 32, so index 33 changes bit 1.
                ReadyStatus |= ((UInt32)1 << nIndex);
                return;
            }
            ReadyStatus &= ~((UInt32)1 << nIndex);
        }

        public bool GetTimeOutStatus(int nIndex)
        {
            // Timeout is defined as not ready, so both views share the one ReadyStatus bit per
            // index.
            return !GetReadyStatus(nIndex);

        }

        public void SetTimeOutStatus(int nIndex, bool Value)
        {
            SetReadyStatus(nIndex, !Value);
        }


    }
}
