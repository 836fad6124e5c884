using System;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    #region StorageManAPI
    /// <summary>
    /// Store Information
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TStoreInfo
    {
        /// <summary>
        /// Must be set to Marshal.SizeOf of this struct before the native call that fills it.
        /// </summary>
        public Int32 cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public String szDeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szStoreName;
        public UInt32 dwDeviceClass;
        public UInt32 dwDeviceType;
        /// <summary>
        /// The device info is embedded inline, not held by pointer, so its size affects the offsets
        /// of all the fields after it.
        /// </summary>
        public TStorageDeviceInfo sdi;
        public UInt32 dwDeviceFlags;
        /// <summary>
        /// Total capacity in bytes is snNumSectors times dwBytesPerSector; 1000 sectors of 512
        /// bytes give 512000 bytes.
        /// </summary>
        public UInt64 snNumSectors;
        public UInt32 dwBytesPerSector;
        public UInt64 snFreeSectors;
        public UInt64 snBiggestPartCreatable;
        public TFileTime ftCreated;
        public TFileTime ftLastModified;
        public UInt32 dwAttributes;
        public UInt32 dwPartitionCount;
        public UInt32 dwMountCount;
    }
    /// <summary>
    /// Storage Device Information
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TStorageDeviceInfo
    {
        public Int32 cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szProfile;
        public UInt32 dwDeviceClass;
        public UInt32 dwDeviceType;
        public UInt32 dwDeviceFlags;
    }
    /// <summary>
    /// Partitions info
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TPartInfo
    {
        /// <summary>
        /// Set to the marshaled size of this struct before the call.
        /// </summary>
        public Int32 cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szPartitionName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szFileSys;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String szVolumeName;
        public Int64 snNumSectors;
        public TFileTime ftCreated;
        public TFileTime ftLastModified;
        public UInt32 dwAttributes;
        public Byte bPartType;
    }
    /// <summary>
    /// To represent a 64-bit value representing the number of 100-nanosecond
    /// intervals that have elapsed since January 1, 1601.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TFileTime
    {
        /// <summary> Specifies the low 32 bits of the FILETIME </summary>
        public UInt32 dwLowDateTime;
        /// <summary> Specifies the high 32 bits of the FILETIME </summary>
        public UInt32 dwHighDateTime;
    }
    /// <summary>For File System Scaning.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TScanParams
    {
        /// <summary> Size of this structure </summary>
        public Int32 cbSize;
        /// <summary> Scanning Options (refer to TScanOptions structure) </summary>
        public TScanOptions so;
        /// <summary> Results of last call to ScanVolume (refer to TScanResults structure) </summary>
        public TScanResults sr;
        /// <summary> Call back function for Progress</summary>
        public IntPtr pfnProgress;
        /// <summary> Call back function for Message</summary>
        public IntPtr pfnMessage;
        /// <summary> Handle for a user created event for signalling cancel</summary>
        public IntPtr hevCancel;
    }
    /// <summary>Options for filesystem scanning</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TScanOptions
    {
        /// <summary> Scanning option flags (Refer to Calleno.MMICommon.DiskToolsAPIConst.SCAN_FLAG_XXX) </summary>
        public UInt32 dwFlags;
        /// <summary> First FAT to use when scanning. Ignored unless SCAN_FLAG_USE_FAT is specified in dwFlags </summary>
        public UInt32 dwFatToUse;
    }
    /// <summary>
    /// Results of a scan by ScanVolume
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TScanResults
    {
        /// <summary> Number of lost clusters fixed </summary>
        public UInt32 dwLostClusters;
        /// <summary> Number of invalid clusters fixed </summary>
        public UInt32 dwInvalidClusters;
        /// <summary> Number of lost cluster chains fixed </summary>
        public UInt32 dwLostChains;
        /// <summary> Number of invalid directories fixed </summary>
        public UInt32 dwInvalidDirs;
        /// <summary> Number of invalid files removed </summary>
        public UInt32 dwInvalidFiles;
        /// <summary> Total number of errors found and fixed </summary>
        public UInt32 dwTotalErrors;
        /// <summary> Percentage of fragmentation </summary>
        public UInt32 dwPercentFrag;
        /// <summary> Are the FATs consistent? </summary>
        public UInt32 fConsistentFats;
        /// <summary> Errors remaining? </summary>
        public UInt32 fErrorNotFixed; 
    }
    #endregion StorageManAPI
}
