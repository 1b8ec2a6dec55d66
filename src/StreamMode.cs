/*
 * Stream modes; NotSet, listed first, is the zero default value.
 */
namespace RalveLin
{
    public enum StreamMode
    {
        NotSet,
        Unicast,
        Multicast
    }
}
