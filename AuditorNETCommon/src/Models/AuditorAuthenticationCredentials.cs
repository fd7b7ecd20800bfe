/*
 * Identifies a store and device together with its keys; the defaults are StoreID 0, DeviceID 9 and
 * empty keys.
 */
namespace AuditorNET.Common.Models
{
    public class AuditorAuthenticationCredentials
    {
        public AuditorAuthenticationCredentials()
        {

        }

        public int StoreID { get; set; } = 0;

        public int DeviceID { get; set; } = 9;

        public string PharmacyLocationKey { get; set; } = string.Empty;

        public string WebServiceKey { get; set; } = string.Empty;

    }
}
