// Stand-in for the Suprema SDK's server object (the SDK can't be had here): the Suprema clocks are
// files like the others (see DeviceConnection), so the server holds nothing.
namespace SupremaServer
{
    public class SupremaServer
    {
    }
}
