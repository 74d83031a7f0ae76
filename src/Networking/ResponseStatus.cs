/*
 * Outcome codes for a request; Default, listed first, is the zero value that an unset field holds.
 */
namespace EVLETEC.Wonderland.Networking
{
    public enum ResponseStatus
    {
        Default,

        Success,
        Timeout,
        Error,
        Unauthorized,
        Invalid,
        Failed,
        NotConnected,
        NotHandled
    }
}
