/*
 * Static helpers that find the machine's first IPv4 address, compute a Mod 10 barcode check digit,
 * and keep AuditorSettings as JSON at one fixed path. Loading returns default settings when the
 * file is missing or its JSON fails to parse. The ID-checked overload builds on that loader, and
 * saving overwrites the same file.
 */
using AuditorNET.Common.Extensions;
using AuditorNET.Common.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AuditorNET.Common
{
    public static class AuditorHelper
    {
        /// <summary>
        /// Returns the first IPv4 entry in this host's DNS record, or null if there is none; an
        /// exception on one entry is printed and the loop moves on to the next.
        /// </summary>
        public static IPAddress? GetLocalIpV4Address()
        {
            var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            for (int index = 0; index < hostEntry.AddressList.Length; index++)
            {
                IPAddress ipAddress;
                try
                {
                    ipAddress = hostEntry.AddressList[index];
                    if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }

                    return ipAddress;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Digits at even indexes (0, 2, ...) are summed and tripled, digits at odd indexes are
        /// added, and the check digit makes the total a multiple of ten; for "123": (1+3)*3=12,
        /// plus 2 gives 14, so the result is "6". Non-digit characters count as 0, blank input
        /// yields an empty string, and checked arithmetic throws OverflowException instead of
        /// wrapping.
        /// </summary>
        public static string Mod10CheckDigit(string barcode)
        {
            barcode = barcode.Trim();
            if (string.IsNullOrEmpty(barcode))
            {
                return string.Empty;
            }

            int tot_chars = barcode.Length;
            int ptr1 = 0;
            int ptr2 = 1;
            int posTotal = 0;
            int negTotal = 0;
            while (ptr1 < tot_chars)
            {
                posTotal = checked(posTotal + barcode.Substring(ptr1, 1)
                                        .parseInt(0));

                ptr1 += 2;
            }

            posTotal = checked(posTotal * 3);
            while (ptr2 < tot_chars)
            {
                negTotal = checked(negTotal + barcode.Substring(ptr2, 1)
                                        .parseInt(0));

                ptr2 += 2;
            }

            var sum = checked(posTotal + negTotal);
            if (sum % 10 == 0)
            {
                return "0";
            }

            return (10 - sum % 10).ToString();
        }

        public static AuditorSettings GetAuditorSettings()
        {
            AuditorSettings auditorSettings = new AuditorSettings();
            if (File.Exists(AuditorSettingsPath))
            {
                string jsonStr = File.ReadAllText(AuditorSettingsPath);
                try
                {
                    // Malformed, empty or null JSON keeps the defaults built above.
                    auditorSettings = JsonConvert.DeserializeObject<AuditorSettings>(jsonStr) ?? auditorSettings;
                }
                catch (Exception)
                {
                }
            }

            return auditorSettings;
        }

        /// <summary>
        /// Overwrites the settings file with the serialized object; write errors propagate, so true
        /// is the only value this returns.
        /// </summary>
        public static bool SaveAuditorSettings(AuditorSettings auditorSettings)
        {
            string content = JsonConvert.SerializeObject(auditorSettings);
            File.WriteAllText(AuditorSettingsPath, content);
            return true;
        }

        /// <summary>
        /// Yields the stored settings only when both StoreID and DeviceID match; otherwise it
        /// returns a fresh default instance rather than the file's values.
        /// </summary>
        public static AuditorSettings GetAuditorSettings(int storeID, int deviceID)
        {
            AuditorSettings auditorSettings = GetAuditorSettings();
            return (auditorSettings.StoreID == storeID && auditorSettings.DeviceID == deviceID)
                ? auditorSettings
                : new AuditorSettings();
        }

        public static string AuditorSettingsPath => @"C:\Program Files (x86)\TxnSynch\AuditorSettings.json";
    }
}
