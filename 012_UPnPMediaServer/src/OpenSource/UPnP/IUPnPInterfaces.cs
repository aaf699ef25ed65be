/*
 * Two interfaces let an object hand out its underlying UPnPDevice or UPnPService.
 */
namespace OpenSource.UPnP
{
	public interface IUPnPDevice
	{
		UPnPDevice GetUPnPDevice();
	}

	public interface IUPnPService
	{
		UPnPService GetUPnPService();
	}
}
