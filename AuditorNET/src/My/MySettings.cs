using System.Configuration;

namespace AuditorNET
{
    /// <summary>
    /// The application settings class behind My.Settings; it holds no settings of its own.
    /// </summary>
    internal sealed class MySettings : ApplicationSettingsBase
    {
        private static MySettings defaultInstance = (MySettings)Synchronized(new MySettings());

        public static MySettings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
