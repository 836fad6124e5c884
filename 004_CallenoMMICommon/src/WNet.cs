/*
 * Maps a network share to a local name through the coredll WNet functions and turns their error
 * codes into text. ConnectToNetDir reads the first configured network place. If that remote folder
 * exists, it splits the path into computer and folder names for the config, drops any existing
 * "CNC" mapping and calls AddConnection. AddConnection pins NUL-terminated copies of its strings
 * into an unmanaged NETRESOURCE for WNetAddConnection3. It retries once when the local name is
 * already in use. StatusCode keeps the last result for callers to pass to Interpretation.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    //////////////////////////////////////////////////////////////
    /// <summary>
    /// Connect and disconnect network resources
    /// </summary>
    public class WNet
    {
        /// <summary>
        /// Win32 network error codes; Interpretation has no case for 1200, 1202, 1203 or 1223, so
        /// those come back as "Unknown Error".
        /// </summary>
        private enum ErrorCode : int
        {
            NO_ERROR = 0,
            ERROR_ACCESS_DENIED = 5,
            ERROR_NOT_SUPPORTED = 50,
            ERROR_REM_NOT_LIST = 51,
            ERROR_DUP_NAME = 52,
            ERROR_BAD_NETPATH = 53,
            ERROR_NETWORK_BUSY = 54,
            ERROR_DEV_NOT_EXIST = 55,
            ERROR_TOO_MANY_CMDS = 56,
            ERROR_ADAP_HDW_ERR = 57,
            ERROR_BAD_NET_RESP = 58,
            ERROR_UNEXP_NET_ERR = 59,
            ERROR_BAD_REM_ADAP = 60,
            ERROR_BAD_NET_NAME = 67,
            ERROR_ALREADY_ASSIGNED = 85,
            ERROR_INVALID_PASSWORD = 86,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_BUSY = 170,
            ERROR_BAD_DEVICE = 1200,
            ERROR_CANCELLED = 1223,
            ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
            ERROR_NO_NET_OR_BAD_PATH = 1203,
            ERROR_NO_NETWORK = 1222,
        }

        /// <summary>
        /// Managed holder only; AddConnection copies its strings into the unmanaged struct below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct NETRESOURCE
        {
            internal int dwType;
            internal string LocalName;
            internal string RemoteName;
            internal string Comment;
            internal string Provider;
        }

        /// <summary>
        /// Field order matches the native NETRESOURCE (scope, type, display type, usage, then four
        /// string pointers), and the pointers must stay valid for the whole native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct UnmanagedNETRESOURCEA
        {
            internal int scope;
            internal int type;
            internal int displayType;
            internal int usage;
            internal unsafe char* lpLocalName;
            internal unsafe char* lpRemoteName;
            internal unsafe char* lpComment;
            internal unsafe char* lpProvider;
        };
        [DllImport("Coredll.dll", CharSet = CharSet.Auto)]
        static extern int WNetAddConnection3(IntPtr hWndOwner,
            ref UnmanagedNETRESOURCEA lpNetResource,
            string lpPassword,
            string lpUserName,
            int dwFlags);
        [DllImport("Coredll.dll", CharSet = CharSet.Auto)]
        static extern int WNetCancelConnection2(string lpName, int dwFlags,
                                                bool bForce);
        /// <summary>
        /// Stays -1 until the first attempt; afterwards it holds the last WNetAddConnection3 result
        /// (0 on success), or the value ConnectToNetDir preset.
        /// </summary>
        public static int StatusCode = -1;
        public static String RemoteFolder = "";
        public static unsafe void AddConnection(string remoteName,string localName,string userName,string password)
        {
            #region >>> ConnectNet <<<
            NETRESOURCE nr = new NETRESOURCE();
            nr.dwType = 0;
            nr.RemoteName = remoteName;
            nr.LocalName = localName;
            nr.Comment = "";
            nr.Provider = "";
                        
            UnmanagedNETRESOURCEA u = new UnmanagedNETRESOURCEA();
            // fixed pins each buffer for the whole block, so the pointers stored in u are valid
            // only inside it, including during the retry.
            fixed (char* l = MarshalHelper(nr.LocalName))
            fixed (char* r = MarshalHelper(nr.RemoteName))
            fixed (char* c = MarshalHelper(nr.Comment))
            fixed (char* p = MarshalHelper(nr.Provider))
            {
                u.scope = 3;
                u.lpLocalName = l;
                u.lpRemoteName = r;
                u.lpComment = c;
                u.lpProvider = p;
                u.type = nr.dwType;
                StatusCode = WNetAddConnection3(IntPtr.Zero, ref u, password, userName, 1);

                // 85 is ERROR_ALREADY_ASSIGNED: the local name is dropped by name, the call is
                // repeated once, and the second result is kept.
                if (StatusCode == 85) 
                {
                    CancelConnection(nr.LocalName);
                    StatusCode = WNetAddConnection3(IntPtr.Zero, ref u, password, userName, 1);
                }
            }
            #endregion

        }

        /// <summary>
        /// Cancel connection of specify net resource.
        /// </summary>
        /// <param name="connName">strconnName</param>
        /// <returns>integer value indicate operation result</returns>
        public static int CancelConnection(String connName)
        {
            // bForce true asks the system to drop the connection even when it is in use; the
            // native result is returned unchanged.
            int ret = WNetCancelConnection2(connName, 1, true);
            return ret;
        }

        /// <summary>
        /// Returns a human-readable error message.
        /// </summary>
        /// <param name="errorCode">integer value indicate error code</param>
        public static String Interpretation(int errorCode)
        {
            // Any integer can be cast to the enum; values without a case fall through to default.
            ErrorCode e = (ErrorCode)errorCode;
            switch (e)
            {
                case ErrorCode.NO_ERROR:
                    return "No Error / Success.";
                case ErrorCode.ERROR_ACCESS_DENIED:
                    return "Access denied.";
                case ErrorCode.ERROR_NOT_SUPPORTED:
                    return "The network request is not supported.";
                case ErrorCode.ERROR_REM_NOT_LIST:
                    return "The remote computer is not available.";
                case ErrorCode.ERROR_DUP_NAME:
                    return "A duplicate name exists on the network.";
                case ErrorCode.ERROR_BAD_NETPATH:
                    return "The network path was not found.";
                case ErrorCode.ERROR_NETWORK_BUSY:
                    return "The network is busy.";
                case ErrorCode.ERROR_DEV_NOT_EXIST:
                    return "The specified network resource or device is not available.";
                case ErrorCode.ERROR_TOO_MANY_CMDS:
                    return "The network BIOS command limit has been reached.";
                case ErrorCode.ERROR_ADAP_HDW_ERR:
                    return "A network adapter hardware error has occured.";
                case ErrorCode.ERROR_BAD_NET_RESP:
                    return "The specified server cannot perform the requested operation.";
                case ErrorCode.ERROR_UNEXP_NET_ERR:
                    return "An unexpected network error has occured.";
                case ErrorCode.ERROR_BAD_REM_ADAP:
                    return "The remote adapter is incompatible.";
                case ErrorCode.ERROR_BAD_NET_NAME:
                    return "The network name cannot be found.";
                case ErrorCode.ERROR_ALREADY_ASSIGNED:
                    return "The local device name is already in use.";
                case ErrorCode.ERROR_INVALID_PASSWORD:
                    return "The specified network password is incorrect.";
                case ErrorCode.ERROR_INVALID_PARAMETER:
                    return "The parameter is incorrect.";
                case ErrorCode.ERROR_BUSY:
                    return "The requested resource is in use.";
                case ErrorCode.ERROR_NO_NETWORK:
                    return "The network is unreachable.";
                default:
                    return "Unknown Error";
            }
        }

        /// <summary>
        /// Attempt to connect to net work directory.
        /// </summary>
        /// <returns>return true if connect successful </returns>
        public static bool ConnectToNetDir()
        {
            bool blResult = false;
            // Only the network place at index 0 is used.
            MMIConfig.ConfigInfo.NetPlace info = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            RemoteFolder = info.RemoteName;

            int ptr;
            String remoteBackupFolderName = "";
            String fullPath = "";
            // Preset so that a missing folder leaves StatusCode at ERROR_NO_NETWORK.
            WNet.StatusCode = 1222;	// ERROR_NO_NETWORK

            if (Directory.Exists(RemoteFolder))
            {
                fullPath = RemoteFolder;
                // Strips the two leading characters of a UNC path; for example \\PC1\Backup gives
                // computer "PC1", folder "Backup" and RemoteFolderName \Backup\. .
                fullPath = fullPath.Substring(2, fullPath.Length-2);
                ptr = fullPath.IndexOf("\\");

                // With no backslash after the computer name, no connection is made, yet the method
                // still returns true because the folder exists.
                if (ptr > 0)
                {
                    MMIConfig.ConfigInfo.RemoteComputerName = fullPath.Substring(0, ptr);
                    remoteBackupFolderName = fullPath.Substring(ptr + 1, fullPath.Length - ptr - 1);
                    MMIConfig.ConfigInfo.RemoteFolderName = "\\" + remoteBackupFolderName + "\\.";
                    CancelConnection("CNC");
                    WNet.AddConnection(info.RemoteName, "CNC", info.UserName, info.Password);
                }
                blResult = true;
            }
            else
            {
                blResult = false;
            }
            return blResult;
        }

        /// <summary>
        /// Appends a NUL so the pinned array reads as a C string.
        /// </summary>
        private static char[] MarshalHelper(String s)
        {
            s += '\0';
            return s.ToCharArray();
        }
    }
}
