/*
 * Turns TCP error codes from the OpenCNC API into localized text by looking up fixed resource
 * keys. One switch gives the message and the other gives the help text. Any code not listed makes
 * either method return null.
 */
using System;

namespace Calleno.MMICommon.Dipole
{
  public class Error
  {
    static public String ErrorCodeMessage(OpenCNC.OcApiTCP.TErrorCode ErrorCode)
    {
      switch (ErrorCode)
      {
        case OpenCNC.OcApiTCP.TErrorCode.ENetUnreachable:   return OpenCNC.ResMap.Lookup("TCP::Error::NetUnreachable");
        case OpenCNC.OcApiTCP.TErrorCode.EHostUnreachable:  return OpenCNC.ResMap.Lookup("TCP::Error::HostUnreachable");
        case OpenCNC.OcApiTCP.TErrorCode.EConnectionAborted:return OpenCNC.ResMap.Lookup("TCP::Error::ConnectionAborted");
        case OpenCNC.OcApiTCP.TErrorCode.EConnectionReset:  return OpenCNC.ResMap.Lookup("TCP::Error::ConnectionReset");
        case OpenCNC.OcApiTCP.TErrorCode.ETimeOut:          return OpenCNC.ResMap.Lookup("TCP::Error::TimeOut");
        case OpenCNC.OcApiTCP.TErrorCode.ETimeOutDropped:   return OpenCNC.ResMap.Lookup("TCP::Error::TimeOutDropped");
      }
      // Callers must handle null for codes outside the six listed.
      return null;
    }
    /// <summary>
    /// The two unreachable codes reuse their message keys without the "::Help" suffix, so their
    /// help text is the same as their message. The other four have separate help keys.
    /// </summary>
    static public String ErrorCodeHelp(OpenCNC.OcApiTCP.TErrorCode ErrorCode)
    {
      switch (ErrorCode)
      {
        case OpenCNC.OcApiTCP.TErrorCode.ENetUnreachable:    return OpenCNC.ResMap.Lookup("TCP::Error::NetUnreachable");
        case OpenCNC.OcApiTCP.TErrorCode.EHostUnreachable:   return OpenCNC.ResMap.Lookup("TCP::Error::HostUnreachable");
        case OpenCNC.OcApiTCP.TErrorCode.EConnectionAborted: return OpenCNC.ResMap.Lookup("TCP::Error::ConnectionAborted::Help");
        case OpenCNC.OcApiTCP.TErrorCode.EConnectionReset:   return OpenCNC.ResMap.Lookup("TCP::Error::ConnectionReset::Help");
        case OpenCNC.OcApiTCP.TErrorCode.ETimeOut:           return OpenCNC.ResMap.Lookup("TCP::Error::TimeOut::Help");
        case OpenCNC.OcApiTCP.TErrorCode.ETimeOutDropped:    return OpenCNC.ResMap.Lookup("TCP::Error::TimeOutDropped::Help");
      }
      return null;
    }
  }
}
