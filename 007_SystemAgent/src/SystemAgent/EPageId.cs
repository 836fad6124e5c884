namespace SystemAgent
{
    /// <summary>
    /// 工業電腦控制器操作模式路徑
    /// </summary>
    public enum EPageId : int
    {
        NULL = -1,
        MAIN,                   // 主選單
        INFO,                   // 系統資訊
        SELECT_SB,                   // 系統備份  & 系統還原
        FILE_DIALOG,                    // 軟體安裝  & 映像檔更新  & 移除操作系統資源檔
        CONFIRM,                    // 軟體安裝  & 映像檔更新  & 移除操作系統資源檔
        FINISH,                    // 軟體安裝  & 映像檔更新  & 移除操作系統資源檔
    }
}
