/*
 * Combinable modifier-key flags whose values equal the Win32 hotkey MOD_ constants.
 */
using System;

namespace Common.Helpers.Hotkeys
{
    [Flags]
    public enum Modifiers : int
    {
        NoMod = 0,
        Alt = 0x0001,
        Ctrl = 0x0002,
        Shift = 0x0004,
        Win = 0x0008
    }
}
