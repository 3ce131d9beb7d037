namespace Common.Helpers.Privileges;

public enum PrivilegeStatus
{
    // The privilege is not assigned.
    NotAssigned = 0,
    // The privilege is assigned, but it is disabled
    Disabled = 1,
    // The privilege is assigned, and it is enabled
    Enabled = 2
}

public enum SetPrivilegeStateErrorType
{
    /// <summary>
    /// None means the privilege state was changed; other values name the failure.
    /// </summary>
    None = 0,
    OutOfMemory = 1,
    UnauthorizedAccess = 2,
    InvalidOperation = 3,
    /// <summary>
    /// The token does not hold the privilege at all, matching NotAssigned.
    /// </summary>
    PrivilegeNotHeld = 4
}
