// ReSharper disable once CheckNamespace

namespace TalroLin
{
    /// <summary>
    /// Integer codes for ICE connection states, from New (0) through Closed (6).
    /// </summary>
    public enum IceConnectionState : int
    {
        New = 0,
        Checking = 1,
        Connected = 2,
        Completed = 3,
        Failed = 4,
        Disconnected = 5,
        Closed = 6
    }
}
