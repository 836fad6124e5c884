namespace Calleno.MMICommon
{
    /// <summary>
    /// A key as the operation log stores it: virtual-key code in the low byte, Shift 0x100,
    /// Control 0x200 and Alt 0x400 in the high byte.
    /// </summary>
    public enum OPLogKeys : ushort
    {
        None = 0, Return = 0x0D, ShiftKey = 0x10, ControlKey = 0x11, Menu = 0x12, CapsLock = 0x14, Escape = 0x1B,
        PageUp = 0x21, PageDown = 0x22, Delete = 0x2E,
        D0 = 0x30, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        NumPad0 = 0x60, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 0x6A, Add = 0x6B, Subtract = 0x6D, Decimal = 0x6E, Divide = 0x6F, F11 = 0x7A,
        NumLock = 0x90, Scroll = 0x91, LShiftKey = 0xA0, RShiftKey = 0xA1, LControlKey = 0xA2, RControlKey = 0xA3,
        LMenu = 0xA4, RMenu = 0xA5, Oem1 = 0xBA, Oemplus = 0xBB, Oemcomma = 0xBC, OemMinus = 0xBD,
        OemPeriod = 0xBE, OemQuestion = 0xBF, Oemtilde = 0xC0, Oem4 = 0xDB, OemPipe = 0xDC, Oem6 = 0xDD, Oem7 = 0xDE,
        Shift = 0x100, Control = 0x200, Alt = 0x400
    }
}
