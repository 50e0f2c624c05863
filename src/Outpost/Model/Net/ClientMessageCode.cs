namespace Pellabex.Outpost.Model.Net
{
    /// <summary>
    /// Codes of the messages the client sends to the game server. The server answers a Ping with a
    /// reliable message of type 5 (TatamiClient), so Ping and Pong sit at 4 and 5 as in the server's
    /// own codes.
    /// </summary>
    public enum ClientMessageCode : ushort
    {
        AuthRequest = 1,
        MatchmakingRequest = 2,
        Ready = 3,
        Ping = 4,
        Pong = 5,
        UserControlUpdate = 6,
        UserJoystickControlUpdate = 7,
        UserInputFireUpdate = 8,
        UserInputFire = 9,
        CameraTargetPosition = 10,
        DeploymentPosition = 11,
        DeathBet = 12,
        TeamBet = 13
    }
}
