/*
 * Unit tests for the logging level chosen by Auditor.GetLogger and for the command classes that
 * turn a pipe-split field array into typed values and PharmAPI request objects. RxFields and
 * CustFields build a fixed baseline field array with chosen indexes replaced. EndToEndTests reuses
 * both to build the frames it sends, so changing a baseline value changes what is expected there
 * too. The level test reads a static shared by the whole process, one reason the assembly runs its
 * tests one at a time.
 */
using System;
using System.Linq;
using AuditorNET.Commands;
using AuditorNET.Common.Models;
using PharmAPIClient.Dtos;
using Xunit;

namespace AuditorNET.Tests
{
    public class LoggerLevelTests
    {
        /// <summary>
        /// The lowercase "low" is expected to give High, so the words are matched case-sensitively
        /// and an unmatched word ends on High.
        /// </summary>
        [Theory]
        [InlineData("LOW", Logger.msgPriority.Low)]
        [InlineData("L", Logger.msgPriority.Low)]
        [InlineData("MEDIUM", Logger.msgPriority.Medium)]
        [InlineData("MED", Logger.msgPriority.Medium)]
        [InlineData("M", Logger.msgPriority.Medium)]
        [InlineData("low", Logger.msgPriority.High)]
        public void GetLogger_SetsTheLevelFromItsWord(string word, Logger.msgPriority expected)
        {
            // The returned logger is ignored; the assertion reads Logger.GlobalLoggingLevel, which
            // GetLogger is expected to set as a side effect.
            Auditor.GetLogger(word);
            Assert.Equal(expected, Logger.GlobalLoggingLevel);
        }
    }

    public class SendRxTests
    {
        // Field order as in SendRx's constructor: 0 Rx, 1 refill, 8 lookup code, 19 charge account, 21 credit limit, ...
        internal static string[] RxFields(params (int index, string value)[] changes)
        {
            // The baseline holds 26 fields, indexes 0 to 25; the optional indexes 26 to 28 are
            // left out so tests can add them.
            string[] fields = { "12345", "2", "ACC1", "2026-01-05", "00093-1234", "x", "25", "10", "LC1", "MAST1", "Jane", "Doe",
                "1 Main", "Apt 2", "Town", "TX", "75001", "555-1", "555-2", "Y", "1970-03-04", "100", "12", "ROW1", "Y", "N" };
            // The array grows to the highest changed index plus one when that exceeds 26: changes
            // at 26, 27 and 28 give 29 fields. DefaultIfEmpty(0) keeps Max from throwing when no
            // changes are passed.
            int length = Math.Max(fields.Length, changes.Select(c => c.index + 1).DefaultIfEmpty(0).Max());
            // Slots added by the resize stay null unless a change fills them, so changing only
            // index 28 leaves 26 and 27 null. The initializer builds a new array on each call, so
            // callers may edit the result.
            Array.Resize(ref fields, length);
            foreach (var change in changes)
            {
                fields[change.index] = change.value;
            }
            return fields;
        }

        /// <summary>
        /// The same settings object goes to the constructor and to To_Prescription_Request; only
        /// AddCheckDigit is set and everything else keeps its default.
        /// </summary>
        private static Prescription_Request Request(string[] fields, bool addCheckDigit = false)
        {
            var settings = new AuditorSettings { AddCheckDigit = addCheckDigit };
            return new SendRx(fields, settings).To_Prescription_Request(settings);
        }

        /// <summary>
        /// With the short code "LC1" the item number is Rx 12345 padded to nine digits plus refill
        /// 2 padded to three, giving 000012345002. An 11-character code is used as it is; a
        /// 10-character code with AddCheckDigit gets its check digit 5 appended.
        /// </summary>
        [Theory]
        [InlineData("LC1", false, "000012345002")]
        [InlineData("12345678901", false, "12345678901")]
        [InlineData("1234567890", true, "12345678905")]
        public void ItemNumber_IsTheLongLookupCodeOrThePaddedRxAndRefill(string lookupCode, bool addCheckDigit, string expected)
        {
            Assert.Equal(expected, Request(RxFields((8, lookupCode)), addCheckDigit).ItemNumber);
        }

        [Fact]
        public void OptionalFields_AbsentAndPresent()
        {
            // The baseline lacks the three optional trailing fields; without them the account is
            // expected active, LastCost zero and TaxableIndicator 1.
            string[] shortFields = RxFields();
            Assert.True(new SendRx(shortFields, new AuditorSettings()).blnAccountActive);
            // The expected text is formatted with N2 in the current culture instead of written
            // out, so the test holds wherever the decimal separator differs.
            Assert.Equal(0m.ToString("N2"), Request(shortFields).LastCost);
            Assert.Equal(1, Request(shortFields).TaxableIndicator);

            // Supplying 3, N and Y at indexes 26 to 28 flips all three expectations.
            string[] fullFields = RxFields((26, "3"), (27, "N"), (28, "Y"));
            Assert.False(new SendRx(fullFields, new AuditorSettings()).blnAccountActive);
            Assert.Equal(3m.ToString("N2"), Request(fullFields).LastCost);
            Assert.Equal(0, Request(fullFields).TaxableIndicator);
        }

        /// <summary>
        /// Payment type 2 is expected only when the charge-account flag is Y and the credit limit
        /// is nonzero; failing either gives 0.
        /// </summary>
        [Theory]
        [InlineData("Y", "100", 2)]
        [InlineData("Y", "0", 0)]
        [InlineData("N", "100", 0)]
        public void PaymentTypeID_NeedsChargeAccountAndCreditLimit(string chargeAccount, string creditLimit, int expected)
        {
            Assert.Equal(expected, Request(RxFields((19, chargeAccount), (21, creditLimit))).PaymentTypeID);
        }
    }

    public class SendCustTests
    {
        /// <summary>
        /// Unlike RxFields there is no resize: the baseline has 21 fields, indexes 0 to 20, and a
        /// change beyond 20 throws IndexOutOfRangeException. The tests below use index 10 as the
        /// charge-account flag, 11 as the birth date, 12 as the credit limit and 19 as the active
        /// flag.
        /// </summary>
        internal static string[] CustFields(params (int index, string value)[] changes)
        {
            string[] fields = { "ACC1", "Jane", "Doe", "1 Main", "Apt 2", "Town", "TX", "75001", "555-1", "555-2", "Y",
                "1970-03-04", "100", "12", "MAST1", "Y", "N", "note", "N", "Y", "ROW9" };
            foreach (var change in changes)
            {
                fields[change.index] = change.value;
            }
            return fields;
        }

        /// <summary>
        /// The account counts as active when either the charge-account flag or the active field is
        /// Y.
        /// </summary>
        [Theory]
        [InlineData("Y", "N", true)]
        [InlineData("N", "Y", true)]
        [InlineData("N", "N", false)]
        public void AccountActive_FromChargeAccountOrActiveField(string chargeAccount, string active, bool expected)
        {
            Assert.Equal(expected, new SendCust(CustFields((10, chargeAccount), (19, active))).blnAccountActive);
        }

        [Theory]
        [InlineData("Y", "100", 2)]
        [InlineData("Y", "0", 0)]
        [InlineData("N", "100", 0)]
        public void PaymentTypeID_NeedsChargeAccountAndCreditLimit(string chargeAccount, string creditLimit, int expected)
        {
            var cust = new SendCust(CustFields((10, chargeAccount), (12, creditLimit)));
            Assert.Equal(expected, cust.To_Patient_Request(new AuditorSettings()).PaymentTypeID);
        }

        [Fact]
        public void Birthday_FallsBackTo1900()
        {
            // An unparsable birth date is expected to fall back to the 1900 default instead of
            // throwing.
            Assert.Equal(new DateTime(1970, 3, 4), new SendCust(CustFields()).dDOB);
            Assert.Equal(new DateTime(1900, 1, 1), new SendCust(CustFields((11, "not a date"))).dDOB);
        }
    }

    public class SendChargeTests
    {
        /// <summary>
        /// Five fixed fields (an account value, the type, the amount, a timestamp and a
        /// description), then any extras, of which a sixth is read as the sub-account list.
        /// </summary>
        private static SendCharge Charge(string type, string amount = "25", params string[] more)
        {
            return new SendCharge(new[] { "MAST1", type, amount, "2026-01-05 XXXXXXXX 22:30:00.00", "desc" }.Concat(more).ToArray());
        }

        [Theory]
        [InlineData("payment", ChargeType.PAYMENT)]
        [InlineData("Charge", ChargeType.CHARGE)]
        [InlineData("CREDIT", ChargeType.CREDIT)]
        public void Type_MatchesInAnyCase(string type, ChargeType expected)
        {
            // Type words map to ChargeType whatever their letter case.
            Assert.Equal(expected, Charge(type).oType);
        }

        [Fact]
        public void UnknownType_Throws()
        {
            // An unrecognized type is expected to throw ArgumentException from the constructor
            // itself.
            Assert.Throws<ArgumentException>(() => Charge("REFUND"));
        }

        [Fact]
        public void Amount_DropsALeadingPlus()
        {
            // The sign is removed but the amount stays text.
            Assert.Equal("25", Charge("CHARGE", "+25").sAmount);
        }

        [Fact]
        public void PayDate_KeepsTheFirst10AndLast11Characters()
        {
            // The timestamp's middle filler can't be parsed, so this passes only if the date part
            // and time part are kept and everything between them is dropped.
            Assert.Equal(new DateTime(2026, 1, 5, 22, 30, 0), Charge("CHARGE").dPayDate);
        }

        [Fact]
        public void SubAccounts_SplitOnCommas()
        {
            // With no sixth field the list is expected to be null, not empty; "A,B" gives two
            // entries.
            Assert.Null(Charge("CHARGE").oSubAccounts);
            Assert.Equal(new[] { "A", "B" }, Charge("CHARGE", "25", "A,B").oSubAccounts);
        }
    }
}
