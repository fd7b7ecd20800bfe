using System.Diagnostics;
using Microsoft.VisualBasic;

namespace AuditorNET.My
{
    [HideModuleName]
    [DebuggerNonUserCode]
    internal sealed class MySettingsProperty
    {
        [System.ComponentModel.Design.HelpKeyword("My.Settings")]
        internal static global::AuditorNET.MySettings Settings
        {
            get
            {
                return global::AuditorNET.MySettings.Default;
            }
        }

        public MySettingsProperty()
        {
        }
    }
}
