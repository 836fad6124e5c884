/*
 * Controls the on-screen soft keyboard. Initial selects the configured input method and, on OS
 * version 7 or later, sets the registry flag that enables or disables automatic SIP popping, based
 * on the touch settings. GetKeyBoardSize reads the keyboard size from the KeyMap element in an XML
 * resource. Show and Hide act only when touch is enabled.
 */
using System;

using Calleno.OpenCNC;
using System.IO;
using System.Xml;
using System.Drawing;
using Microsoft.WindowsCE.Forms;

using static Calleno.MMICommon.Paths;

namespace Calleno.MMICommon
{
  public class SIPKeyBoard
  {
    static public void Initial()
    {
      SetStyle(MMIConfig.SIPStyle);

      //For touch panel to show SIP
      if ((Machine.Param.isTouchEnable) || (Machine.Param.TouchType == 9))
      {
        SetCE7_SIP_Auto(true);
      }
      else
      {
        SetCE7_SIP_Auto(false);
      }      

    }

    static public Size GetKeyBoardSize()
    {
      int Width = 0;
      int Height = 0;
      Size kbSize = new Size(Width, Height);

      // search from release path
      Res.RePath(SIPXML);

      StreamReader sr = Utility.StreamReader( Res.RePath(SIPXML), "SIP_FILE_KEY_PLACEHOLDER");
      XmlTextReader r = new XmlTextReader(sr);

      if (r == null)
        return kbSize;

      // Turns off resolution of external resources referenced by the XML.
      r.XmlResolver = null;

      try
      {
        String strToken;
        while (r.Read())
        {
          XmlNodeType nType = r.NodeType;

          // Every KeyMap element with attributes overwrites the size, so the last one in the file
          // wins.
          if (nType == XmlNodeType.Element && r.Name == "KeyMap" && r.HasAttributes)
          {
            strToken = r.GetAttribute("Width");
            if (strToken.Length > 0)
            {
              Width = Convert.ToInt32(strToken);
            }

            strToken = r.GetAttribute("Height");
            if (strToken.Length > 0)
            {
              Height = Convert.ToInt32(strToken);
            }
          }
        }

        r.Close();
      }
      catch
      {
        if (r != null)
          r.Close();
      }

      kbSize.Width = Width;
      kbSize.Height = Height;
      return kbSize;
    }

    static public void Show(int Left, int Top)
    {
      if (Machine.Param.isTouchEnable)
      {
        CallenoSIP.SetIMPos(Left, Top);
        CallenoSIP.ShowIM(true);
      }
    }

    static public void Hide()
    {
      if (Machine.Param.isTouchEnable)
      {
        CallenoSIP.ShowIM(false);
      }

    }

    static public void SetStyle(string SIPKeyBoardName)
    {
      InputPanel ip = new InputPanel();

      // If no input method has that name, the current one stays unchanged.
      foreach (InputMethod im in ip.InputMethods)
      {
        if (im.Name == SIPKeyBoardName)
        {
          ip.CurrentInputMethod = im;
          break;
        }
      }
    }

    static private void SetCE7_SIP_Auto(bool bEnabled)
    {
      if (Tools.WinOS.Ver >= 7)
      {
        OpenNETCF.Win32.RegistryKey reg;
        reg = OpenNETCF.Win32.Registry.CurrentUser.OpenSubKey(@"ControlPanel\SIP", true);
        // The flag is inverted: Disabled=0 enables automatic SIP and 1 turns it off.
        if (reg != null)
          reg.SetValue("Disabled", (bEnabled ? 0 : 1));
      }
    }

    static private string SIPXML = @"\Common\CALLENO_SIP.XML";
  }
}
