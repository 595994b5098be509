/*
 * Integer-backed connection kinds: general, VNC, RDP and a reserved value.
 */
namespace TalroLin
{
    public enum ConnectionType : int
    {
        General = 0,
        Vnc = 1,
        Rdp = 2,
        Reserved = 3,
    }
}
