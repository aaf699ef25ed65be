using System.Net;
using ManagedUPnP;

namespace UPnP_MediaServer
{
    public partial class UPnP_MediaServer
    {
        /// <summary>
        /// Raises FoundHsUPnPPlayer once for each player found whose name starts with
        /// "HS UPnP Player ", on its AVTransport service, with the name, MAC and address.
        /// </summary>
        void mdsServices_StatusNotifyAction(object sender, AutoEventedDiscoveryServices<Service>.StatusNotifyActionEventArgs a)
        {
            Service svc = a.Data as Service;
            if (a.NotifyAction == AutoEventedDiscoveryServices<Service>.NotifyAction.ServiceAdded && svc != null
                && svc.Id.StartsWith("urn:upnp-org:serviceId:AVTransport") && svc.Device.FriendlyName.StartsWith("HS UPnP Player "))
            {
                IPAddress ip = svc.Device.RootHostAddresses[0];
                if (FoundHsUPnPPlayer != null)
                {
                    FoundHsUPnPPlayer(svc.Device.FriendlyName, RequestMACAddress(ip), ip);
                }
            }
        }
    }
}
