/*
 * Loads the tables that describe logged operations and converts key codes to and from their logged
 * text. LogTableReader reads up to three XML files into a shared dictionary of IDInfo entries
 * keyed by a 16-bit ID. Each IDInfo holds, for one ID, the text for each data value, a lookup from
 * name to value and a default text. OPLogKeysConverter packs a key and its Shift, Ctrl and Alt
 * state into an OPLogKeys value and renders that as text such as "Sft+Ctr+5". It also turns such
 * text back into key presses sent through keybd_event.
 */
using System;
using System.Runtime.InteropServices;

using System.IO;
using System.Collections.Generic;

using System.Windows.Forms;

using System.Xml;
using System.Runtime.CompilerServices;

using Calleno;
using Calleno.MMICommon.Tools;

using Calleno.OpenCNC;


namespace Calleno.MMICommon
{
    public class LogTableReader
    {
        /// <summary>
        /// Static, so every reader shares one table; each new LogTableReader replaces it with an
        /// empty one and loads all files again.
        /// </summary>
        private static Dictionary<UInt16, IDInfo> _LogTable;
        public LogTableReader()
        {
            _LogTable = new Dictionary<ushort, IDInfo>();
            // Files are read in LogTableFilePath order. Where an ID occurs in more than one file,
            // the first file fixes its value text and name; later files only add DATA entries and
            // replace DEFAULT.
            for ( int index = 0; index < LogTableFilePath.Length; index++ )
                LoadLogTable( LogTableFilePath[index] );
        }

        #region Feild

        /// <summary>
        /// Built by the static initializer before any constructor runs; the middle file is resolved
        /// through Paths.Res.Std rather than Paths.Res.
        /// </summary>
        static string[] LogTableFilePath = { 
                Paths.Res.RePath( @"\Common\Log\LogTable.xml" ),
                Paths.Res.Std.RePath( @"\Common\Log\MMIActionTable.xml" ),
                Paths.Res.RePath( @"\Common\Log\CustomActionTable.xml" )
                                            };

        #endregion
        #region Method

        /// <summary>
        /// Returns false only when the file does not exist; load failures are shown in a message
        /// box and still return true. Only direct children of the root named ID (compared by
        /// Str.Equ) are read.
        /// </summary>
        private bool LoadLogTable( string path )
        {
            if ( !File.Exists( path ) )
                return false;
            try
            {

                XmlDocument XMLDoc = new XmlDocument();
                XMLDoc.Load( @path );
                XmlNode XMLNode_Root = XMLDoc.DocumentElement;

                for ( int index = 0; index < XMLNode_Root.ChildNodes.Count; index++ )
                {
                    XmlNode node_Id = XMLNode_Root.ChildNodes[index];

                    if ( Str.Equ( node_Id.Name, "ID" ) )
                    {
                        XmlElement ele_Id = ( XmlElement ) node_Id;
                        IDInfo idInfo = new IDInfo();
                        

                            // The value attribute is read as hex after every "0x" is removed:
                            // "0x1A2B" gives 6699. Text that is not hex, or that exceeds 0xFFFF,
                            // throws, and the general catch then ends the whole file.
                            UInt16 key = UInt16.Parse( ele_Id.GetAttribute( "value" ).Replace( "0x", "" ), System.Globalization.NumberStyles.HexNumber );
                        if ( !_LogTable.ContainsKey( key ) )
                        {

                            // Value keeps the attribute as written in the file, not the parsed
                            // number.
                            idInfo.Value = ele_Id.GetAttribute( "value" );
                            idInfo.Name = ele_Id.GetAttribute( "name" );

                            if ( ele_Id.HasChildNodes )
                            {
                                for ( int childIndex = 0; childIndex < ele_Id.ChildNodes.Count; childIndex++ )
                                {
                                    XmlNode node_Child = ele_Id.ChildNodes[childIndex];
                                    // Comment and text children are skipped so that only elements
                                    // reach the cast.
                                    if ( node_Child.NodeType != XmlNodeType.Element )
                                        continue;
                                    XmlElement ele_Child = ( XmlElement ) node_Child;

                                    if ( Str.Equ( ele_Child.Name, "DATA" ) )
                                    {
                                        // DATA value attributes are read as decimal, unlike the
                                        // ID's hex. A repeated value within one ID, or a name
                                        // repeated after upper-casing, makes Add throw
                                        // ArgumentException, which ends the file with the
                                        // duplicate message. In that case this ID's half-built
                                        // entry is not added, while IDs added earlier stay.
                                        idInfo.DataTable.Add( Convert.ToUInt16( ele_Child.GetAttribute( "value" ) ), ele_Child.InnerText );
                                        // Names are stored upper-cased, so a matching lookup key
                                        // has to be upper-case too.
                                        if ( ( ele_Child.GetAttribute( "name" ).Length != 0 ) )
                                            idInfo.NameTable.Add( ele_Child.GetAttribute( "name" ).ToUpper(), Convert.ToUInt16( ele_Child.GetAttribute( "value" ) ) );
                                    }
                                    else if ( Str.Equ( ele_Child.Name, "DEFAULT" ) )
                                        idInfo.Default = ele_Child.InnerText;
                                }
                            }
                            _LogTable.Add( key, idInfo );
                        }
                        else
                        {

                            // An ID already loaded from an earlier file gets this file's DATA
                            // entries added to it; a value or name already present throws and
                            // stops the file as above.
                            if ( ele_Id.HasChildNodes )
                            {
                                for ( int childIndex = 0; childIndex < ele_Id.ChildNodes.Count; childIndex++ )
                                {
                                    XmlNode node_Child = ele_Id.ChildNodes[childIndex];
                                    if ( node_Child.NodeType != XmlNodeType.Element )
                                        continue;
                                    XmlElement ele_Child = ( XmlElement ) node_Child;

                                    if ( Str.Equ( ele_Child.Name, "DATA" ) )
                                    {
                                        _LogTable[key].DataTable.Add( Convert.ToUInt16( ele_Child.GetAttribute( "value" ) ), ele_Child.InnerText );
                                        if ( !( ele_Child.GetAttribute( "name" ).Length == 0 ) )
                                            _LogTable[key].NameTable.Add( ele_Child.GetAttribute( "name" ).ToUpper(), Convert.ToUInt16( ele_Child.GetAttribute( "value" ) ) );
                                    }
                                    else if ( Str.Equ( ele_Child.Name, "DEFAULT" ) )
                                        _LogTable[key].Default = ele_Child.InnerText;

                                }
                            }
                        }
                    }

                }
            }

            catch ( ArgumentException )
            {
                // Duplicate keys in DataTable or NameTable raise ArgumentException; other
                // failures, such as a bad number or malformed XML, go to the general handler.
                ShowMessageBox.Show( "There are duplicate values of node in \"" + path + "\" ." );
            }
            catch ( Exception ex )
            {
                ShowMessageBox.Show( "Failed to load \"" + path + "\":\n" + ex.ToString() );
            }
            return true;
        }


        #endregion

        #region Property

        /// <summary>
        /// Returns the shared dictionary itself, so changes made through it are seen by every
        /// reader.
        /// </summary>
        public Dictionary<ushort, IDInfo> LogTable
        {
            get { return _LogTable; }
        }

        #endregion

    }

    /// <summary>
    /// Data for one logged ID: DataTable maps a data value to its text, NameTable maps an
    /// upper-cased name to that value, and Default holds the DEFAULT element's text.
    /// </summary>
    public class IDInfo
    {
        private string _value;
        private string _name;
        private string _default;
        public Dictionary<ushort, string> DataTable;
        public Dictionary<string, ushort> NameTable;

        public IDInfo()
        {
            DataTable = new Dictionary<ushort, string>();
            NameTable = new Dictionary<string, ushort>();
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Default
        {
            get
            {
                return _default;
            }
            set
            {
                // Every "{datavalue}" becomes the format item "{0}", so "Speed {datavalue}%" is
                // stored as "Speed {0}%". A null value throws here.
                int i = value.IndexOf( "{datavalue}" );
                if ( i == -1 )
                    _default = value;
                else
                    _default = value.Replace( "{datavalue}", "{0}" );
            }
        }
    }

    public static class OPLogKeysConverter
    {
        /// <summary>
        /// keybd_event from Coredll.dll, the Windows CE core library, synthesizes a key press or
        /// release; dwFlags 0 presses and KEYEVENTF_KEYUP releases.
        /// </summary>
        [DllImport( "Coredll.dll", EntryPoint = "keybd_event", SetLastError = true )]
        extern private static void keybd_event(
        byte bVk,
        byte bScan,
        uint dwFlags,
        uint dwExtraInfo );
        const int KEYEVENTF_EXTENDEDKEY = 0x01;
        const int KEYEVENTF_KEYUP = 0x02; // key up
        const int KEYEVENTF_KEYDOWN = 0x00; //key down 

        /// <summary>
        /// Values already typed as OPLogKeys or ushort are cast as they are; any other type,
        /// including null, gives None.
        /// </summary>
        public static OPLogKeys ConvertFrom( object value )
        {
            if ( value is Keys || value is UInt32 )
            {
                // A boxed Keys is unboxed through int; a boxed UInt32 is unboxed directly.
                UInt32 keyCode = value is Keys ? ( UInt32 ) ( int ) value : ( UInt32 ) value;
                // Keys holds its modifiers in bits 16 to 18 (Shift 0x10000, Control 0x20000, Alt
                // 0x40000). Shifting right by 8 moves them to 0x100, 0x200 and 0x400, the bits
                // ConvertToString reads, while the low byte keeps the key code. Example:
                // Keys.Control | Keys.A is 0x20041, which gives 0x0200 | 0x41 = 0x0241. All other
                // bits are dropped.
                UInt32 shift = ( keyCode >> ( 8 - 0 ) ) & 0xff00;
                UInt32 key = keyCode & ( 0x00ff );
                return ( OPLogKeys ) ( shift | key );
            }
            else if ( value is OPLogKeys || value is ushort )
            {
                return ( OPLogKeys ) value;
            }
            return OPLogKeys.None;
        }

        public static string ConvertToString( OPLogKeys value )
        {
            string strConvert = "";
            // Modifier prefixes always come out in the order Sft+, Ctr+, Alt+, so Shift+Ctrl+Alt
            // gives "Sft+Ctr+Alt+" before the key text.
            if ( ( ( ( ushort ) value ) & 0x0100 ) == 0x0100 )
            {
                strConvert = strConvert + "Sft+";
            }
            if ( ( ( ( ushort ) value ) & 0x0200 ) == 0x0200 )
            {
                strConvert = strConvert + "Ctr+";
            }
            if ( ( ( ( ushort ) value ) & 0x0400 ) == 0x0400 )
            {
                strConvert = strConvert + "Alt+";
            }

            // Only the low byte names the key; the modifier bits were handled above.
            ushort key = ( ushort ) ( ( ( ushort ) value ) & 0x00ff );

            // Any value from D0 to D9 is written as its distance from D0, and any value from
            // NumPad0 to NumPad9 as N plus its distance from NumPad0, so NumPad0 plus 3 becomes
            // "N3".
            if ( key >= ( ushort ) OPLogKeys.D0 && key <= ( ushort ) OPLogKeys.D9 )
            {
                strConvert = strConvert + ( ( key - ( ushort ) OPLogKeys.D0 ).ToString() );
            }
            else if ( key >= ( ushort ) OPLogKeys.NumPad0 && key <= ( ushort ) OPLogKeys.NumPad9 )
            {
                strConvert = strConvert + 'N' + ( ( key - ( ushort ) OPLogKeys.NumPad0 ).ToString() );
            }
            else
            {
                // Named keys get short forms that ScriptToSendVKCode accepts back; F11 is logged
                // as FenuNext.
                switch ( ( OPLogKeys ) key )
                {
                    case OPLogKeys.LControlKey:
                        strConvert = strConvert + ( "LCtrl" );
                        break;
                    case OPLogKeys.RControlKey:
                        strConvert = strConvert + ( "RCtrl" );
                        break;
                    case OPLogKeys.LMenu:
                        strConvert = strConvert + ( "LAlt" );
                        break;
                    case OPLogKeys.RMenu:
                        strConvert = strConvert + ( "RAlt" );
                        break;
                    case OPLogKeys.LShiftKey:
                        strConvert = strConvert + ( "LShift" );
                        break;
                    case OPLogKeys.RShiftKey:
                        strConvert = strConvert + ( "RShift" );
                        break;
                    case OPLogKeys.NumLock:
                        strConvert = strConvert + ( "NumL" );
                        break;
                    case OPLogKeys.Scroll:
                        strConvert = strConvert + ( "ScrL" );
                        break;
                    case OPLogKeys.CapsLock:
                        strConvert = strConvert + ( "CapL" );
                        break;
                    case OPLogKeys.Divide:
                        strConvert = strConvert + ( "N/" );
                        break;
                    case OPLogKeys.Multiply:
                        strConvert = strConvert + ( "N*" );
                        break;
                    case OPLogKeys.Subtract:
                        strConvert = strConvert + ( "N-" );
                        break;
                    case OPLogKeys.Add:
                        strConvert = strConvert + ( "N+" );
                        break;
                    case OPLogKeys.Decimal:
                        strConvert = strConvert + ( "N." );
                        break;
                    case OPLogKeys.Oem1:
                        strConvert = strConvert + ( ";" );
                        break;
                    case OPLogKeys.Oemplus:
                        strConvert = strConvert + ( "+" );
                        break;
                    case OPLogKeys.Oemcomma:
                        strConvert = strConvert + ( "," );
                        break;
                    case OPLogKeys.OemMinus:
                        strConvert = strConvert + ( "-" );
                        break;
                    case OPLogKeys.OemPeriod:
                        strConvert = strConvert + ( "." );
                        break;
                    case OPLogKeys.OemQuestion:
                        strConvert = strConvert + ( "/" );
                        break;
                    case OPLogKeys.Oemtilde:
                        strConvert = strConvert + ( "`" );
                        break;
                    case OPLogKeys.Oem4:
                        strConvert = strConvert + ( "[" );
                        break;
                    case OPLogKeys.OemPipe:
                        strConvert = strConvert + ( "\\" );
                        break;
                    case OPLogKeys.Oem6:
                        strConvert = strConvert + ( "]" );
                        break;
                    case OPLogKeys.Oem7:
                        strConvert = strConvert + ( "'" );
                        break;
                    case OPLogKeys.ControlKey:
                        strConvert = strConvert + ( "CtrlKey" );
                        break;
                    case OPLogKeys.Menu:
                        strConvert = strConvert + ( "AltKey" );
                        break;
                    case OPLogKeys.ShiftKey:
                        strConvert = strConvert + ( "ShiftKey" );
                        break;
                    case OPLogKeys.F11:
                        strConvert = strConvert + ( "FenuNext" );
                        break;
                    // Other keys fall back to the enum's own text for the value.
                    default:
                        try
                        {
                            strConvert = strConvert + ( ( OPLogKeys ) key ).ToString();
                        }
                        catch
                        {
                            strConvert = strConvert + ( String.Format( "Kx{0,02:X}", key ) );
                        }
                        break;
                }
            }

            return strConvert;
        }

        /// <summary>
        /// Replays a logged key text as real key events. Modifier prefixes are removed and
        /// remembered, and the remaining text is matched to a key. The modifiers are then pressed,
        /// the key is pressed and released, and the modifiers are released. Returns false, sending
        /// nothing, when the text names no key. Example: "sft+n3" is upper-cased to "SFT+N3", sets
        /// Shift and leaves "N3", which selects NumPad3.
        /// </summary>
        public static bool ScriptToSendVKCode( string script )
        {
            const int VK_SHIFT = 0x10;
            const int VK_CONTROL = 0x11;
            const int VK_MENU = 0x12; //ALT

            // Upper-casing lets the mixed-case output of ConvertToString, such as "Sft+" or
            // "LCtrl", match the upper-case labels below.
            script = script.ToUpper();

            bool isShift = false;
            bool isCtrl = false;
            bool isAlt = false;
            int index = -1;
            OPLogKeys kCode = OPLogKeys.None;

            // Each prefix is removed once, at its first occurrence wherever it sits; a repeated
            // prefix stays in the text passed to the key match.
            index = script.IndexOf( "SFT+" );
            if ( index > -1 )
            {
                isShift = true;
                script = script.Remove( index, "SFT+".Length );
            }

            index = script.IndexOf( "CTR+" );
            if ( index > -1 )
            {
                isCtrl = true;
                script = script.Remove( index, "CTR+".Length );
            }

            index = script.IndexOf( "ALT+" );
            if ( index > -1 )
            {
                isAlt = true;
                script = script.Remove( index, "ALT+".Length );
            }

            // Besides the short forms written by ConvertToString, ESC, PAGE UP, PAGE DOWN and DEL
            // are also accepted.
            switch ( script )
            {
                case "0":
                    kCode = OPLogKeys.D0;
                    break;
                case "1":
                    kCode = OPLogKeys.D1;
                    break;
                case "2":
                    kCode = OPLogKeys.D2;
                    break;
                case "3":
                    kCode = OPLogKeys.D3;
                    break;
                case "4":
                    kCode = OPLogKeys.D4;
                    break;
                case "5":
                    kCode = OPLogKeys.D5;
                    break;
                case "6":
                    kCode = OPLogKeys.D6;
                    break;
                case "7":
                    kCode = OPLogKeys.D7;
                    break;
                case "8":
                    kCode = OPLogKeys.D8;
                    break;
                case "9":
                    kCode = OPLogKeys.D9;
                    break;
                case "N0":
                    kCode = OPLogKeys.NumPad0;
                    break;
                case "N1":
                    kCode = OPLogKeys.NumPad1;
                    break;
                case "N2":
                    kCode = OPLogKeys.NumPad2;
                    break;
                case "N3":
                    kCode = OPLogKeys.NumPad3;
                    break;
                case "N4":
                    kCode = OPLogKeys.NumPad4;
                    break;
                case "N5":
                    kCode = OPLogKeys.NumPad5;
                    break;
                case "N6":
                    kCode = OPLogKeys.NumPad6;
                    break;
                case "N7":
                    kCode = OPLogKeys.NumPad7;
                    break;
                case "N8":
                    kCode = OPLogKeys.NumPad8;
                    break;
                case "N9":
                    kCode = OPLogKeys.NumPad9;
                    break;
                case "LCTRL":
                    kCode = OPLogKeys.LControlKey;
                    break;
                case "RCTRL":
                    kCode = OPLogKeys.RControlKey;
                    break;
                case "LALT":
                    kCode = OPLogKeys.LMenu;
                    break;
                case "RALT":
                    kCode = OPLogKeys.RMenu;
                    break;
                case "LSHIFT":
                    kCode = OPLogKeys.LShiftKey;
                    break;
                case "RSHIFT":
                    kCode = OPLogKeys.RShiftKey;
                    break;
                case "NUML":
                    kCode = OPLogKeys.NumLock;
                    break;
                case "SCRL":
                    kCode = OPLogKeys.Scroll;
                    break;
                case "CAPL":
                    kCode = OPLogKeys.CapsLock;
                    break;
                case "N/":
                    kCode = OPLogKeys.Divide;
                    break;
                case "N*":
                    kCode = OPLogKeys.Multiply;
                    break;
                case "N-":
                    kCode = OPLogKeys.Subtract;
                    break;
                case "N+":
                    kCode = OPLogKeys.Add;
                    break;
                case "N.":
                    kCode = OPLogKeys.Decimal;
                    break;
                case ";":
                    kCode = OPLogKeys.Oem1;
                    break;
                case "+":
                    kCode = OPLogKeys.Oemplus;
                    break;
                case ",":
                    kCode = OPLogKeys.Oemcomma;
                    break;
                case "-":
                    kCode = OPLogKeys.OemMinus;
                    break;
                case ".":
                    kCode = OPLogKeys.OemPeriod;
                    break;
                case "/":
                    kCode = OPLogKeys.OemQuestion;
                    break;
                case "`":
                    kCode = OPLogKeys.Oemtilde;
                    break;
                case "[":
                    kCode = OPLogKeys.Oem4;
                    break;
                case "\\":
                    kCode = OPLogKeys.OemPipe;
                    break;
                case "]":
                    kCode = OPLogKeys.Oem6;
                    break;
                case "'":
                    kCode = OPLogKeys.Oem7;
                    break;
                case "CTRLKEY":
                    kCode = OPLogKeys.ControlKey;
                    break;
                case "ALTKEY":
                    kCode = OPLogKeys.Menu;
                    break;
                case "SHIFTKEY":
                    kCode = OPLogKeys.ShiftKey;
                    break;
                case "FENUNEXT":
                    kCode = OPLogKeys.F11;
                    break;

                case "ESC":
                    kCode = OPLogKeys.Escape;
                    break;
                case "PAGE UP":
                    kCode = OPLogKeys.PageUp;
                    break;
                case "PAGE DOWN":
                    kCode = OPLogKeys.PageDown;
                    break;
                case "DEL":
                    kCode = OPLogKeys.Delete;
                    break;

                // Any other text is tried as an OPLogKeys member name, ignoring case; text that
                // matches none returns false before any key is sent.
                default:
                    try
                    {
                        kCode = ( OPLogKeys ) Enum.Parse( typeof( OPLogKeys ), script, true );
                    }
                    catch
                    {
                        kCode = OPLogKeys.None;
                        return false;
                    }
                    break;
            }

            byte vCode;

            try
            {
                // Only the low byte of the key value is sent as the virtual-key code.
                vCode = unchecked( ( ( byte ) ( ushort ) kCode ) );
            }
            catch
            {
                return false;
            }

            // Key codes from 'A' to 'Z' (0x41 to 0x5A) are always sent with Shift held, whether or
            // not Sft+ was given.
            if ( ( vCode >= 'A' && vCode <= 'Z' ) )
                isShift = true;

            // Modifiers go down in the order Shift, Ctrl, Alt before the key and are released
            // after it in that same order; the flag 2 used for release equals KEYEVENTF_KEYUP.
            if ( isShift )
                keybd_event( VK_SHIFT, 0, 0, 0 );

            if ( isCtrl )
                keybd_event( VK_CONTROL, 0, 0, 0 );

            if ( isAlt )
                keybd_event( VK_MENU, 0, 0, 0 );


            keybd_event( vCode, 0, 0, 0 );
            keybd_event( vCode, 0, KEYEVENTF_KEYUP, 0 );


            if ( isShift )
                keybd_event( VK_SHIFT, 0, 2, 0 );

            if ( isCtrl )
                keybd_event( VK_CONTROL, 0, 2, 0 );

            if ( isAlt )
                keybd_event( VK_MENU, 0, 2, 0 );

            return true;
        }
    }



}       //End of namespace Calleno
