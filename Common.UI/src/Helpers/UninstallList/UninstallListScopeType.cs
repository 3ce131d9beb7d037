using System;

namespace Common.Helpers.UninstallList;

/// <summary>
/// Possible values correspond to uninstallation list folders from
/// Uninstall list ( Uninstall list ) Registry key:
/// LocalMachine is HKEY_LOCAL_MACHINE,
/// CurrentUser is HKEY_CURRENT_USER,
/// UsersExceptCurrent is HKEY_USERS, excluding HKEY_USERS\.DEFAULT,
/// AllScopes = LocalMachine | CurrentUser | UsersExceptCurrent
/// AllUsers = CurrentUser | UsersExceptCurrent
/// LocalMachineAndCurrentUser = LocalMachine | CurrentUser
/// </summary>
[Flags]
public enum UninstallListScopeType
{
	/// <summary>
	/// None selects no registry folder; test flags with HasFlag or bitwise and, not equality.
	/// </summary>
	None = 0,
	LocalMachine = 1,
	CurrentUser = 2,
	UsersExceptCurrent = 4,
	/// <summary>
	/// Combined members are plain sums of distinct bits, so LocalMachineAndCurrentUser is 3,
	/// AllUsers 6 and AllScopes 7.
	/// </summary>
	LocalMachineAndCurrentUser = LocalMachine + CurrentUser,
	AllUsers = CurrentUser + UsersExceptCurrent,
	AllScopes = LocalMachine + UsersExceptCurrent + CurrentUser
}
