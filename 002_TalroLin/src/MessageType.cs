// ReSharper disable once CheckNamespace
namespace TalroLin
{
    /// <summary>
    /// Integer codes for signalling, port-bound, pipe-closure, forwarder-closure and ICE-state
    /// messages.
    /// </summary>
    public enum MessageType : int
    {

        Signalling = 0,
        PortBound = 1,
        ClosedPipe = 2,
        ForwarderClosed = 3,
        IceState = 4,
    }
}
