/*
 * Builds an XML-serializable charge record from one split input line, in the CashRegister data
 * contract namespace. The array constructor reads positions 0 to 5, maps the type word to
 * ChargeType, turns the amount into decimal text and reassembles the date text before parsing it.
 * Each value-type property has a companion ...Specified flag that XmlSerializer checks before
 * writing the element. The constructor sets the flags for type and date only.
 */
using AuditorNET.Common.Extensions;
using System;
using System.Xml.Serialization;

namespace AuditorNET.Commands
{
    /// <summary>
    /// The XmlType namespace qualifies every serialized element with the data contract namespace
    /// shown instead of the empty default.
    /// </summary>
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/CashRegister")]
    [System.Diagnostics.DebuggerStepThrough()]
    public class SendCharge
    {
        private System.DateTime dPayDateField;

        /// <summary>
        /// XmlSerializer writes dPayDate only while this flag is true, so a date set without the
        /// flag is dropped from the XML.
        /// </summary>
        private bool dPayDateFieldSpecified;

        private decimal numBalanceField;

        /// <summary>
        /// The array constructor never sets this, so numBalance stays 0 and is left out of the XML
        /// unless a caller sets both.
        /// </summary>
        private bool numBalanceFieldSpecified;

        /// <summary>
        /// Null when the line has no sixth field; XmlArray IsNullable writes a null array as a nil
        /// element instead of omitting it.
        /// </summary>
        private string[] oSubAccountsField;

        private ChargeType oTypeField;

        private bool oTypeFieldSpecified;

        /// <summary>
        /// Kept as text: the constructor stores the parsed decimal turned back into a string with
        /// current-culture formatting.
        /// </summary>
        private string sAmountField;

        private string sMasterAccountField;

        private string sPayDescriptionField;

        private string sRowIDField;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading
        /// XML.
        /// </summary>
        public SendCharge() { }

        /// <summary>
        /// Needs at least five elements, or IndexOutOfRangeException is thrown. The type is checked
        /// first, so an unknown type throws before any other property is set.
        /// </summary>
        public SendCharge(string[] fields)
        {
            // [0] - master account
            // [1] - type of transaction
            // [2] - amount
            // [3] - date of transaction
            // [4] - description of charge
            // [5] - sub account

            switch (fields[1].ToUpper())
            {
                // ToUpper makes the match case-insensitive, so payment, Payment and PAYMENT all
                // give ChargeType.PAYMENT.
                case "PAYMENT":
                    this.oType = ChargeType.PAYMENT;
                    break;
                case "CHARGE":
                    this.oType = ChargeType.CHARGE;
                    break;
                case "CREDIT":
                    this.oType = ChargeType.CREDIT;
                    break;
                default:
                    throw new ArgumentException($"SendCharge Type {fields[1].ToUpper()} was not recognized");
            }

            this.oTypeSpecified = true;

            // A leading plus is stripped before parsing, so +12.50 becomes 12.50; Replace removes
            // every plus sign, not only the first. Text with a plus elsewhere goes to parseDecimal
            // unchanged.
            if (fields[2].IndexOf("+") == 0)
                this.sAmount = fields[2].Replace("+", "").parseDecimal().ToString();
            else
                this.sAmount = fields[2].parseDecimal().ToString();

            // Keeps the first 10 and the last 11 characters, joined by one space, and drops
            // whatever lies between them. For a 25-character field that is characters 0-9 and
            // 14-24, 22 characters in all. Fields shorter than 11 characters throw
            // ArgumentOutOfRangeException, and from 11 to 20 characters the two slices overlap.
            string d = fields[3].Substring(0, 10) + " " + fields[3].Substring(fields[3].Length - 11);
            this.dPayDate = d.parseDate(DateTime.UtcNow);
            this.dPayDateSpecified = true;
            this.sMasterAccount = fields[0];
            this.sPayDescription = fields[4];

            // Split keeps empty entries: a,,b gives three sub accounts with an empty middle one,
            // and an empty sixth field gives one empty string.
            if (fields.Length > 5)
                this.oSubAccounts = fields[5].Split(',');
        }

        /// <remarks/>
        public System.DateTime dPayDate
        {
            get
            {
                return this.dPayDateField;
            }
            set
            {
                this.dPayDateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dPayDateSpecified
        {
            get
            {
                return this.dPayDateFieldSpecified;
            }
            set
            {
                this.dPayDateFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal numBalance
        {
            get
            {
                return this.numBalanceField;
            }
            set
            {
                this.numBalanceField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numBalanceSpecified
        {
            get
            {
                return this.numBalanceFieldSpecified;
            }
            set
            {
                this.numBalanceFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] oSubAccounts
        {
            get
            {
                return this.oSubAccountsField;
            }
            set
            {
                this.oSubAccountsField = value;
            }
        }

        /// <remarks/>
        public ChargeType oType
        {
            get
            {
                return this.oTypeField;
            }
            set
            {
                this.oTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool oTypeSpecified
        {
            get
            {
                return this.oTypeFieldSpecified;
            }
            set
            {
                this.oTypeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string sAmount
        {
            get
            {
                return this.sAmountField;
            }
            set
            {
                this.sAmountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string sMasterAccount
        {
            get
            {
                return this.sMasterAccountField;
            }
            set
            {
                this.sMasterAccountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string sPayDescription
        {
            get
            {
                return this.sPayDescriptionField;
            }
            set
            {
                this.sPayDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string sRowID
        {
            get
            {
                return this.sRowIDField;
            }
            set
            {
                this.sRowIDField = value;
            }
        }
    }
}
