/*
 * Identifies the user views, from device list to thing management.
 */
namespace BridaVo.Navigation
{
    public enum UserViewType
    {
        DeviceList,
        ConnectionInfo,
        Settings,
        About,
        ThingManagement
    }
}
