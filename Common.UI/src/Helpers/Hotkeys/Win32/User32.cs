/*
 * Imports user32 calls that register and unregister global hotkeys, each keyed by window handle
 * and id.
 */
using System.Runtime.InteropServices;

namespace Common.Helpers.Hotkeys.Win32
{
	public static class User32
	{
		[DllImport("user32.dll")]
		internal static extern bool RegisterHotKey(nint hWnd, int id, int fsModifiers, int vk);

		[DllImport("user32.dll")]
		internal static extern bool UnregisterHotKey(nint hWnd, int id);
	}
}
