namespace Calleno.MMICommon
{
    /// <summary>
    /// API 執行回傳狀態。
    /// </summary>
    public enum EAPI_STATUS
    {
        /// <summary>
        /// 不支援此方法,頁面端憑此項直接跳過進度檢查。
        /// </summary>
        S_NOSUPPORT = -1,
        /// <summary>
        /// 成功,詳細資訊請參考函式說明。
        /// </summary>
        S_OK = 0x0,
        /// <summary>
        ///一般失敗，詳細資訊請參考函式說明。
        /// </summary>
        S_FALSE = 0x1,

        /// <summary>
        ///程式最外圍Try catch回傳
        /// </summary>
        S_FAIL = unchecked((int)0x80004005)
    }
}
