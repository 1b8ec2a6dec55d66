/*
 * Two address modes; Dhcp, listed first, is the zero default value.
 */
namespace RalveLin
{
    public enum DhcpModes
    {
        Dhcp,
        Static
    }
}
