/*
 * Tests for AuditorHelper's Mod10 check digit, the string parsing extensions and their fallbacks,
 * and the settings file. The settings tests read and write AuditorHelper.AuditorSettingsPath, the
 * same file ServiceFixture and the settings-form test save to, which is why the assembly attribute
 * below turns off parallel runs. Each settings test writes the file first instead of relying on
 * what an earlier test left there.
 */
using System;
using System.IO;
using AuditorNET.Common;
using AuditorNET.Common.Extensions;
using AuditorNET.Common.Models;
using Xunit;

// The settings file is one fixed path shared by every test, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AuditorNET.Tests
{
    public class CheckDigitTests
    {
        /// <summary>
        /// Blank input gives an empty string rather than a digit, leaving nothing to append.
        /// </summary>
        [Theory]
        [InlineData("12345", "7")]
        [InlineData("55", "0")]      // sum 20 ends in 0
        [InlineData("1A345", "9")]   // the letter counts as 0
        [InlineData("   ", "")]
        public void Mod10CheckDigit(string barcode, string expected)
        {
            Assert.Equal(expected, AuditorHelper.Mod10CheckDigit(barcode));
        }

        [Fact]
        public void GetItemLookupCode_AppendsTheDigitOnlyWhenAsked()
        {
            // The appended digit is the one Mod10CheckDigit gives for "12345"; with false the code
            // passes through unchanged.
            Assert.Equal("123457", "12345".GetItemLookupCode(true));
            Assert.Equal("12345", "12345".GetItemLookupCode(false));
        }
    }

    public class ParseTests
    {
        /// <summary>
        /// "YES" is expected to parse as false, so only the listed true forms count.
        /// </summary>
        [Theory]
        [InlineData("t", true)]
        [InlineData("1", true)]
        [InlineData("YES", false)]
        public void ParseBoolean(string text, bool expected)
        {
            Assert.Equal(expected, text.parseBoolean());
        }

        /// <summary>
        /// An empty string, unparsable text and DateTime.MinValue's text all give the fallback, so
        /// the minimum date is treated as no date.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("not a date")]
        [InlineData("0001-01-01")]
        public void ParseDate_FallsBackToTheDefault(string text)
        {
            var fallback = new DateTime(1900, 1, 1);
            Assert.Equal(fallback, text.parseDate(fallback));
            // A valid date is parsed normally whatever the fallback.
            Assert.Equal(new DateTime(2026, 1, 5), "2026-01-05".parseDate(fallback));
        }

        [Fact]
        public void ParseDecimal_FallsBackToTheDefault()
        {
            // Non-numeric text gives the supplied default instead of throwing.
            Assert.Equal(7m, "abc".parseDecimal(7m));
            Assert.Equal(12m, "12".parseDecimal(7m));
        }
    }

    public class SettingsFileTests
    {
        [Fact]
        public void SaveThenGet_RoundTrips()
        {
            // All five fields get non-default values so the round trip proves each is written and
            // read back.
            AuditorHelper.SaveAuditorSettings(new AuditorSettings { StoreID = 42, DeviceID = 3, PharmacyLocationKey = "K42", AuditorPort = 50001, AddCheckDigit = true });

            AuditorSettings loaded = AuditorHelper.GetAuditorSettings();

            Assert.Equal(42, loaded.StoreID);
            Assert.Equal(3, loaded.DeviceID);
            Assert.Equal("K42", loaded.PharmacyLocationKey);
            Assert.Equal(50001, loaded.AuditorPort);
            Assert.True(loaded.AddCheckDigit);
        }

        [Theory]
        [InlineData("{not json")]
        [InlineData("")]
        [InlineData("null")]
        public void MalformedOrEmptyFile_GivesDefaults(string text)
        {
            // Written straight to the file, bypassing SaveAuditorSettings, to put malformed
            // content there.
            File.WriteAllText(AuditorHelper.AuditorSettingsPath, text);

            AuditorSettings loaded = AuditorHelper.GetAuditorSettings();

            // Broken JSON, an empty file and a JSON null each yield a default object instead of
            // throwing or returning null: store 0 and port 49595.
            Assert.Equal(0, loaded.StoreID);
            Assert.Equal(49595, loaded.AuditorPort);
        }

        [Theory]
        [InlineData(43, 3)]
        [InlineData(42, 4)]
        public void OtherStoreOrDevice_GivesDefaults(int storeID, int deviceID)
        {
            // The saved file belongs to store 42, device 3.
            AuditorHelper.SaveAuditorSettings(new AuditorSettings { StoreID = 42, DeviceID = 3, PharmacyLocationKey = "K42" });

            Assert.Equal("K42", AuditorHelper.GetAuditorSettings(42, 3).PharmacyLocationKey);
            // When either the store or the device differs from the file, defaults come back, with
            // an empty key rather than null.
            Assert.Equal(string.Empty, AuditorHelper.GetAuditorSettings(storeID, deviceID).PharmacyLocationKey);
        }
    }
}
