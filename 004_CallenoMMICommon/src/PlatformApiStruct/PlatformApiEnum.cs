namespace Calleno.MMICommon.PlatformApiEnum
{
    /// <summary>
    /// Result of the LCD resolution calls of PlatformAPI.dll (boot configuration read/write).
    /// </summary>
    public enum PAPI_LcdResResult { Success, ReadWriteFail, NotSupport }

    /// <summary>
    /// Device numbers of PlatformAPI DeviceBaseAddr; no caller names one.
    /// </summary>
    public enum PAPI_Device { }
}

namespace Calleno.MMICommon.PlatformEnum
{
    /// <summary>
    /// Hardware IDs reported by PlatformAPI GetHW_ID (values as read in Platform.ReadHardwareID).
    /// </summary>
    public enum HW_ID
    {
        Unknow = -1, _3A6Av1 = 0, _3B6Bv1 = 1, _30GM = 2, _HHB = 3, _21A = 4, _11B = 5, _22A = 6, _EHMC_M3 = 7,
        _EHMC_M2 = 11, _3A6Av2 = 16, _3B6Bv2 = 17,
    }
}
