using System.Net;

namespace ObtaNo
{
    /// <summary>
    /// Keeps the local addresses seen, for DNSUtility.
    /// </summary>
    public interface IDNSAddressStore
    {
        void addAddress(IPAddress address);
        void removeAddress(IPAddress address);
        IPAddress[] getAddresses();
    }
}
