namespace Calleno.MMICommon
{
    #region 自動調機功能
    /// <summary>
    /// 自動調機流程
    /// </summary>
    internal enum AT_STATE { SELECT_AXIS = 0, SET_LIMIT, SET_OPTIONS, TUNNING, RESULT }

    #region 調機用結構體
    /// <summary>
    /// 調機用的軸資訊
    /// </summary>
    internal struct AxisInfo
    {
        public int VendorID;
        public int AxisID;
        public int PortID;

        public string AxisName; /* 用於顯示軸資訊(Gain,Ratio,Scale等..), 若是半閉迴路則顯示NoEncoder */
    }
    #endregion
    #endregion

    /// <summary>
    /// 扭力燈號測試API回傳型別
    /// </summary>
    public enum EAPI_STATUS
    {
        /// <summary>
        /// Values follow the COM HRESULT convention, which keeps them compatible with callers that
        /// check for negative failure codes.
        /// </summary>
        S_NOSUPPORT = -1, //表示不支援此功能
        S_OK = 0,
        S_FALSE = 1,  //表示OK，但非預期
        /// <summary>
        /// 0x80004005 does not fit in an int, so unchecked is needed to store it as a negative
        /// value.
        /// </summary>
        S_FAIL = unchecked((int)0x80004005), //表示不OK
    }
}
