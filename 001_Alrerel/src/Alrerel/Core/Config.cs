/*
 * Builds every service address from one server root and picks the mobile and incident services for
 * the selected environment. The root comes from the ALREREL_SERVER environment variable, read on
 * each access, or a fixed default. The selected environment is static and stays Cloud until
 * SetEnvironemnt is called, so that call must come before the base addresses are read.
 */
using System;

namespace Alrerel.Core
{
    public class Config
    {
        private static EnvironmentType _environment = EnvironmentType.Cloud;

        /// <summary>
        /// Trailing slashes are trimmed so appended paths such as "/cloud" never produce a double
        /// slash.
        /// </summary>
        public static string Server => (System.Environment.GetEnvironmentVariable("ALREREL_SERVER") ?? "http://127.0.0.1:5080").TrimEnd('/');

        public static string CloudEnviornmentMobileService => Server + "/cloud";
        public static string CloudEnvironmentIncidentService => Server + "/cloud/incident";
        public static string EUEnviornmentMobileService => Server + "/eu";
        public static string EUEnvironmentIncidentService => Server + "/eu/incident";
        public static string OnPremEnviornmentMobileService => Server + "/onprem";
        public static string OnPremEnvironmentIncidentService => Server + "/onprem/incident";

        public static string AboutUrl => Server + "/about";
        public static string SupportUrl => Server + "/support";
        public static string TermsUrl => Server + "/terms";

        /// <summary>
        /// Thirty minutes expressed in milliseconds: 30 × 60 × 1000 = 1,800,000.
        /// </summary>
        public static double TimerMaximumInterval = TimeSpan.FromMinutes(30).TotalMilliseconds;

        public static string BaseUrl
        {
            get
            {
                switch (_environment)
                {
                    case EnvironmentType.EU:
                        return EUEnviornmentMobileService;
                    // Canada has no paths of its own and shares the on-premises service.
                    case EnvironmentType.Canada:
                    case EnvironmentType.OnPrem:
                        return OnPremEnviornmentMobileService;
                    // Cloud, and any other value, falls back to the cloud service.
                    default:
                        return CloudEnviornmentMobileService;
                }
            }
        }

        public static string IncidentServiceBaseUrl
        {
            get
            {
                switch (_environment)
                {
                    case EnvironmentType.EU:
                        return EUEnvironmentIncidentService;
                    case EnvironmentType.Canada:
                    case EnvironmentType.OnPrem:
                        return OnPremEnvironmentIncidentService;
                    default:
                        return CloudEnvironmentIncidentService;
                }
            }
        }

        public static void SetEnvironemnt(EnvironmentType environment)
        {
            _environment = environment;
        }
    }
}
