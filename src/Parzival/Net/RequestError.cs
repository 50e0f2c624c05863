namespace Pellabex.Parzival.Net
{
    /// <summary>
    /// Why a WebServiceManager request failed: a custom error status (Command), an unsuccessful
    /// status (Response), a failure while sending (Request), an abort, or a time-out while
    /// connecting or waiting for the response.
    /// </summary>
    public enum RequestError
    {
        Command,
        Response,
        Request,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }
}
