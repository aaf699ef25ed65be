// Stand-in for the OpenSource.UPnP device stack (outside code, not served by a registry): the smart
// control point. The real one finds devices by SSDP multicast search and announcements, which are
// not sent or heard here (loopback only), so this one reports no device; it keeps the handlers its
// callers register.
namespace OpenSource.UPnP
{
    public class UPnPSmartControlPoint
    {
        public delegate void DeviceHandler(UPnPSmartControlPoint sender, UPnPDevice device);

        public event DeviceHandler OnAddedDevice;
        public event DeviceHandler OnRemovedDevice;

        public UPnPSmartControlPoint(DeviceHandler onAddedDevice)
        {
            OnAddedDevice += onAddedDevice;
        }
    }
}
