namespace SystemAgent
{
    /// <summary>
    /// 工業電腦控制器操作模式路徑
    /// </summary>
    public enum EOperation : int
    {
        NULL = -1,
        MAIN,                                       // 主選單
        INFO,                                   // 系統資訊
        SYSTEM_BACKUP,                           // 系統備份
        SYSTEM_RESTORE,                        // 系統還原
        SOFTWARE_INSTALL,                      // 軟體安裝
        IMAGE_UPGRADE,                	       // 映像檔更新
        OCRES_REMOVE,                  // 移除操作系統資源檔

        /// <summary>
        /// Count of the real modes; NULL is not included. New modes go before this entry.
        /// </summary>
        MAX_OPERATION_MODE,                // 操作模式數量
    }
}
