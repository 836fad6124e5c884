/*
 * Small system helpers: the OS major version, setting the local date or time, and reading free
 * virtual and physical memory. The date and time setters read the current local time first, change
 * only their three fields and write the whole structure back, so the fields they do not take keep
 * their present values. The memory helpers fill a fresh status structure on each call.
 */
using System;

namespace Calleno.MMICommon.Tools
{
    public class WinOS
    {
        //取得作業系統的Major Version
        public static int Ver
        {
            get{ return Environment.OSVersion.Version.Major; }
        }

        #region Set system date
        public static bool SetSystemDate(short Year, short Month, short Day)
        {
            WinApi.SystemTime sysTime = new WinApi.SystemTime();
            // Reading the current time first keeps the hour, minute, second and millisecond fields
            // as they are while only the date changes.
            WinApi.GetLocalTime( ref sysTime );

            sysTime.wDay   = Day;
            sysTime.wMonth = Month;
            sysTime.wYear  = Year;

            // Returns the result of WinApi.SetLocalTime, so a rejected date gives false instead of
            // an exception.
            return WinApi.SetLocalTime(ref sysTime);
        }
        #endregion Set system date

        #region Set system time
        public static bool SetSystemTime(short Hour, short Minute, short Second)
        {
            WinApi.SystemTime sysTime = new WinApi.SystemTime();
            // Same read-modify-write as SetSystemDate; here the date fields are kept and only
            // hour, minute and second change.
            WinApi.GetLocalTime( ref sysTime );

            sysTime.wHour   = Hour;
            sysTime.wMinute = Minute;
            sysTime.wSecond = Second;

            return WinApi.SetLocalTime(ref sysTime);
        }
        #endregion Set system time

        #region Memory
        public class Mem
        {
            public static UInt32 GetVirtualAvailable()
            {
                WinApi.MemoryStatus mstatus = new WinApi.MemoryStatus();
                // Each call queries a new snapshot, so two calls in a row can return different
                // figures.
                WinApi.GlobalMemoryStatus(out mstatus);

                return mstatus.AvailableVirtual;
            }

            public static UInt32 GetPhysicalAvailable()
            {
                WinApi.MemoryStatus mstatus = new WinApi.MemoryStatus();
                WinApi.GlobalMemoryStatus(out mstatus);

                return mstatus.AvailablePhysical;
            }
        }
        #endregion
    }
}
