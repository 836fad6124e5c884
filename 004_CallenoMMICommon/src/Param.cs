/*
 * Wraps one tunable parameter behind a single integer Value and groups such wrappers into a fixed
 * grid. The parameter can come from the system parameter table, the serial PLC axis table or a
 * serial servo drive. A ParamDescriptor is built with its source type; LoadParamInfo then stores
 * the parameter number and spec object, fills the description and range text, and reads a first
 * value. After that, Value reads and writes go to the source picked by the type.
 * TParamDescriptorZone creates every cell of its grid up front with one shared type and keeps
 * optional column titles.
 */
using System;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class ParamDescriptor
    {
        /// <summary>
        /// Parameter number text. System and serial PLC axis parameters parse it to an integer
        /// index on every read and write; serial servo parameters pass it as the key to
        /// FetchCommand.
        /// </summary>
        private string m_szParamNo;
        private string m_szParamDescription;
        private string m_szParamRange;
        /// <summary>
        /// Last value read or loaded. Value returns it unchanged when the type matches no case in
        /// GetParamValue.
        /// </summary>
        private Int32 m_nParamValue;
        private int m_nPortID;
        /// <summary>
        /// Slot of this parameter in the serial servo read cache. It is found once in GetParamInfo
        /// and used by every later serial read.
        /// </summary>
        private int m_nSerialCacheIndex;
        private EParamType m_EParamType;
        private EParamProperty m_EParamProperty;
        /// <summary>
        /// Spec object passed to LoadParamInfo. SetParamValue casts it back to TunningCommandList
        /// for serial parameters, so serial writes through Value need LoadParamInfo to have run
        /// first.
        /// </summary>
        private Object m_ParamInfoObject;

        public ParamDescriptor(EParamType ParamType)
        {
            m_szParamNo = null;
            m_szParamDescription = null;
            m_szParamRange = null;
            m_nParamValue = 0;
            m_EParamType = ParamType;
            m_nPortID = 0;
            m_nSerialCacheIndex = 0;
            // Defaults to writable; only serial parameters replace this, from their command
            // permission text.
            m_EParamProperty = EParamProperty.Writable;
        }

        /// <summary>
        /// Each get goes back to the source instead of returning a cached copy. Each set writes
        /// straight through and drops the success flag that SetParamValue returns.
        /// </summary>
        public int Value
        {
            get
            {
                return GetParamValue();
            }
            set
            {
                SetParamValue(value);
            }
        }

        public string Description
        {
            get
            {
                return m_szParamDescription;
            }
        }

        public string Range
        {
            get
            {
                return m_szParamRange;
            }
        }

        public string Title
        {
            get
            {
                return m_szParamNo;
            }
        }

        public EParamProperty Property
        {
            get
            {
                return m_EParamProperty;
            }
        }

        public bool LoadParamInfo(string PNo, Object ParamInfo)
        {
            return LoadParamInfo(PNo, ParamInfo, 0);
        }

        /// <summary>
        /// The number is stored before the try, so it stays set even when loading fails. Any
        /// exception from the cast or the lookups in GetParamInfo is swallowed and reported as
        /// false. UniqueID is used only by serial parameters, as the port ID.
        /// </summary>
        public bool LoadParamInfo(string PNo, Object ParamInfo, int UniqueID)
        {
            m_szParamNo = PNo;
            try
            {
                GetParamInfo(ParamInfo, UniqueID);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool SetParamValue(int val)
        {
            bool bRet = true;

            switch (m_EParamType)
            {
                case EParamType.SysParam:
                    {
                        Cnc.Param[Utility.FastIntParse(m_szParamNo)] = val;
                        break;
                    }
                case EParamType.SerialParam:
                    {
                        // FetchCommand is called twice with the same number, once for the index
                        // and once for the sub-index of the drive command. Only this case can
                        // report a failed write through the return value.
                        int dwCmdId = ((TunningCommandList)(m_ParamInfoObject)).FetchCommand(m_szParamNo).Index;
                        int dwSubIndex = ((TunningCommandList)(m_ParamInfoObject)).FetchCommand(m_szParamNo).SubIndex;
                        bRet = Machine.SerialServo.WriteData(m_nPortID, dwCmdId, dwSubIndex, val);
                        break;
                    }
                case EParamType.SPLCAParam:
                    {
                        SerialPLCAxis.Param[Utility.FastIntParse(m_szParamNo)] = val;
                        break;
                    }
            }
            return bRet;
        }

        private int GetParamValue()
        {
            switch (m_EParamType)
            {
                case EParamType.SerialParam:
                    // Reads through the cache slot found at load time, so it gives a meaningful
                    // value only after LoadParamInfo has run.
                    Machine.SerialServo.ReadData(m_nPortID, m_nSerialCacheIndex, ref m_nParamValue);
                    break;
                case EParamType.SysParam:
                    m_nParamValue = Cnc.Param[Utility.FastIntParse(m_szParamNo)];
                    break;
                case EParamType.SPLCAParam:
                    m_nParamValue = SerialPLCAxis.Param[Utility.FastIntParse(m_szParamNo)];
                    break;
                default:
                    break;
            }
            return m_nParamValue;
        }

        private void GetParamInfo(Object ParamInfoObject, int UniqueID)
        {
            switch (m_EParamType)
            {
                case EParamType.SysParam:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        TParamSpec TParamInfo1 = (TParamSpec)ParamInfoObject;
                        // The caption key ends in the spec number, so each system parameter gets
                        // its own text.
                        m_szParamDescription = ResMap.Lookup("Browser::SysParam_Axes::Caption::" + TParamInfo1.No.ToString());
                        // Range text is the two bounds joined by a tilde; for example, LBound 0
                        // and UBound 500 give "0~500".
                        m_szParamRange = TParamInfo1.LBound.ToString() + "~" + TParamInfo1.UBound.ToString();
                        m_nParamValue = Cnc.Param[Utility.FastIntParse(m_szParamNo)];
                        break;
                    }
                case EParamType.SerialParam:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        m_nPortID = UniqueID;
                        TunningCommandList TSerialParamInfo = (TunningCommandList)ParamInfoObject;
                        m_szParamDescription = TSerialParamInfo.FetchCommand(m_szParamNo).Description;
                        m_szParamRange = TSerialParamInfo.FetchCommand(m_szParamNo).Range;
                        TunningCommand CmdTemp = TSerialParamInfo.FetchCommand(m_szParamNo);
                        // Permission text decides whether the parameter is read only, writable or
                        // hidden.
                        m_EParamProperty = GetParamProperty(CmdTemp.Permission);
                        // The cache slot is resolved here once, from port, index and sub-index,
                        // before the first read.
                        m_nSerialCacheIndex = Machine.SerialServo.GetCacheListIndex(m_nPortID, CmdTemp.Index, CmdTemp.SubIndex);
                        Machine.SerialServo.ReadData(m_nPortID, m_nSerialCacheIndex, ref m_nParamValue);
                        break;
                    }
                case EParamType.SPLCAParam:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        TParamSpec TParamInfo3 = (TParamSpec)ParamInfoObject;
                        m_szParamDescription = ResMap.Lookup("Browser::SPLCAParam::Caption::" + TParamInfo3.No.ToString());
                        m_szParamRange = TParamInfo3.LBound.ToString() + "~" + TParamInfo3.UBound.ToString();
                        m_nParamValue = SerialPLCAxis.Param[Utility.FastIntParse(m_szParamNo)];
                        break;
                    }
            }
        }

        /// <summary>
        /// Maps the permission text of a serial command. Any other text, including null, keeps the
        /// default Writable.
        /// </summary>
        private EParamProperty GetParamProperty(string szProperty)
        {
            EParamProperty property = EParamProperty.Writable;
            switch (szProperty)
            {
                case "Read Only":
                    {
                        property = EParamProperty.ReadOnly;
                        break;
                    }
                case "Writable":
                    {
                        property = EParamProperty.Writable;
                        break;
                    }
                case "None Visible":
                    {
                        property = EParamProperty.NoneVisible;
                        break;
                    }
            }
            return property;
        }
    }  // End of Class ParamDescriptor

    /// <summary>
    /// Grid of descriptors indexed as [column, row]. All cells share the type given at construction
    /// and exist before any LoadParamInfo call, so each cell still has to be loaded one by one.
    /// </summary>
    public class TParamDescriptorZone
    {
        private int m_nColSize;
        private int m_nRowSize;
        private EParamType m_EParamType;
        private ParamDescriptor[,] m_ParamDescriptor;
        private string[] m_ParamColTitle;

        public TParamDescriptorZone(EParamType ParamType, int nColSize, int nRowSize)
        {
            m_nColSize = nColSize;
            m_nRowSize = nRowSize;
            m_EParamType = ParamType;

            m_ParamDescriptor = new ParamDescriptor[nColSize, nRowSize];
            // Titles start as null until SetColumnTitle sets them. Indexes outside the sizes throw
            // from the arrays.
            m_ParamColTitle = new string[nColSize];

            for (int i = 0; i < m_nColSize; i++)
            {
                for (int j = 0; j < m_nRowSize; j++)
                {
                    m_ParamDescriptor[i, j] = new ParamDescriptor(m_EParamType);
                }
            }
        }

        public ParamDescriptor this[int nCol, int nRow]
        {
            get
            {
                return m_ParamDescriptor[nCol, nRow];
            }
        }

        public Int32 RowSize
        {
            get
            {
                return m_nRowSize;
            }
        }

        public Int32 ColSize
        {
            get
            {
                return m_nColSize;
            }
        }

        public void SetColumnTitle(int nIndex, string szTitle)
        {
            m_ParamColTitle[nIndex] = szTitle;
        }

        public string GetColumnTitle(int nCol)
        {
            return m_ParamColTitle[nCol];
        }
    }// End of Class TParamDescriptorZone
}
