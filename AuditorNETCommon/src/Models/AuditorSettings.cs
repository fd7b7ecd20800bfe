/*
 * Adds a port, service URL, log level, check-digit flag and a PMSPartner field to the credentials,
 * each with a default used when no saved settings apply.
 */
namespace AuditorNET.Common.Models
{
    public class AuditorSettings : AuditorAuthenticationCredentials
    {
        public AuditorSettings()
        {

        }

        public int AuditorPort { get; set; } = 49595;

        public string PharmAPIServiceURL { get; set; } = "https://pharm-api.example/api";

        public string LogPriorityLevel { get; set; } = "HIGH";

        public bool AddCheckDigit { get; set; } = false;

        public string PMSPartner = "SS";
    }
}
