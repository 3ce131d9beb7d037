/*
 * Holds WM_HOTKEY's message number, which Windows posts when a registered hotkey fires.
 */
namespace Common.Helpers.Hotkeys.Win32;

public static class Constants
{
    public const int WM_HOTKEY_MSG_ID = 0x0312;
}
