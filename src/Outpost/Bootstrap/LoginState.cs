namespace Pellabex.Outpost.Bootstrap
{
    /// <summary>
    /// States of the login machine in BootstrapManager: which login was tried last, which conflict
    /// is being settled, and Logged once a user is in.
    /// </summary>
    public enum LoginState
    {
        Default,
        PlatformCredentials,
        IdUid,
        LocalUserConflict,
        LocalUserConflictResolved,
        PlatformUserConflictResolved,
        Logged
    }
}
