using Utils;
using ManagedUPnP;
namespace UPnP_MediaServer.UPnPRender
{
    partial class UPnPRenderService2
    {
        /// <summary>
        /// Keeps the device lists in step with discovery: a found service puts its device into
        /// AllDevices, an AVTransport service into RenderDevices and a RenderingControl service
        /// into ControlDevices; a device can be reported more than once, so the lists are checked
        /// before adding. A removed service takes its device out of all three.
        /// </summary>
        void dsServices_StatusNotifyAction(object sender, AutoEventedDiscoveryServices<Service>.StatusNotifyActionEventArgs a)
        {
            Service svc = a.Data as Service;
            if (svc == null)
            {
                return;
            }
            lock (LockAllDevices)
            {
                if (a.NotifyAction == AutoEventedDiscoveryServices<Service>.NotifyAction.ServiceAdded)
                {
                    if (_allDevices.Contains(svc.Device) == false)
                    {
                        _allDevices.Add(svc.Device);
                        Log.Write(Log.Level.info, "Found UPnP Device: {0} IP: {1}", svc.Device.FriendlyName, svc.Device.RootHostAddresses[0]);
                    }
                    if (svc.Id.StartsWith("urn:upnp-org:serviceId:AVTransport") && _renderDevices.Contains(svc) == false)
                    {
                        _renderDevices.Add(svc);
                        Log.Write(Log.Level.info, " => has Render service");
                    }
                    if (svc.Id.StartsWith("urn:upnp-org:serviceId:RenderingControl") && _controlDevices.Contains(svc) == false)
                    {
                        _controlDevices.Add(svc);
                        Log.Write(Log.Level.info, " => has Control service");
                    }
                }
                else if (a.NotifyAction == AutoEventedDiscoveryServices<Service>.NotifyAction.ServiceRemoved)
                {
                    if (_allDevices.Remove(svc.Device))
                    {
                        Log.Write(Log.Level.info, "Remove UPnP Device: {0} IP: {1}", svc.Device.FriendlyName, svc.Device.RootHostAddresses[0]);
                    }
                    _renderDevices.RemoveAll(s => s.Device.Equals(svc.Device));
                    _controlDevices.RemoveAll(s => s.Device.Equals(svc.Device));
                }
            }
        }
    }
}
