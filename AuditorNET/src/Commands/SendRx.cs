/*
 * SendRx holds one prescription record, shaped for XML serialization in the CashRegister
 * data-contract namespace, and turns it into a Prescription_Request DTO for the pharmacy API
 * client. The array constructor reads a feed message's fields by fixed position into the
 * properties and sets each matching Specified flag so the serializer writes those values. It
 * accepts shorter arrays by skipping the optional trailing positions 26 to 28.
 * To_Prescription_Request then builds the DTO from the stored properties plus the location key in
 * AuditorSettings, and To_Delete_Prescription_Request reuses it and changes only quantity and
 * status.
 */
namespace AuditorNET.Commands {
    using System;
    using PharmAPIClient.Dtos;
    using AuditorNET.Common.Models;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using AuditorNET.Common.Extensions;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/CashRegister")]
    public class SendRx {
        
        /// <summary>
        /// Each value-type field below that has a companion ...FieldSpecified flag follows the
        /// XmlSerializer convention: the value is written only while the matching Specified
        /// property is true, so a default false, zero or DateTime.MinValue is left out unless it is
        /// flagged.
        /// </summary>
        private bool blnChargeAccountField;
        
        private bool blnChargeAccountFieldSpecified;
        
        private bool blnEZCapField;
        
        private bool blnEZCapFieldSpecified;
        
        private bool blnHIPAAField;
        
        private bool blnHIPAAFieldSpecified;
        
        /// <summary>
        /// blnTaxExempt has no Specified companion, so the serializer always writes it, false
        /// included.
        /// </summary>
        private bool blnTaxExemptField;
        
        private System.DateTime dDateField;
        
        private bool dDateFieldSpecified;
        
        private System.DateTime dDateFilledField;
        
        private bool dDateFilledFieldSpecified;
        
        /// <summary>
        /// The decimal fields default to 0 until set, and To_Prescription_Request formats them
        /// whether or not their Specified flag is set.
        /// </summary>
        private decimal numBalanceField;
        
        private bool numBalanceFieldSpecified;
        
        private decimal numCostField;
        
        private bool numCostFieldSpecified;
        
        private decimal numCreditLimitField;
        
        private bool numCreditLimitFieldSpecified;
        
        private decimal numPatientRespField;
        
        private bool numPatientRespFieldSpecified;
        
        private decimal numTotalPriceField;
        
        private bool numTotalPriceFieldSpecified;
        
        /// <summary>
        /// The string properties are marked IsNullable=true, so a null value is serialized as an
        /// empty element flagged xsi:nil rather than being left out.
        /// </summary>
        private string sAccountField;
        
        private string sAddress1Field;
        
        private string sAddress2Field;
        
        private string sCityField;
        
        private string sFirstNameField;
        
        private string sLastNameField;
        
        private string sLookupCodeField;
        
        private string sMasterAccountField;
        
        private string sNDCField;
        
        private string sPhone1Field;
        
        private string sPhone2Field;
        
        /// <summary>
        /// sQty is a string set to "1" by the array constructor whatever the feed says.
        /// </summary>
        private string sQtyField;
        
        private string sRefillField;
        
        private string sRowIDField;
        
        private string sRxField;
        
        private string sStateField;
        
        private string sZipField;

        /// <summary>
        /// Starts as true so that a feed record with 27 or fewer fields, where the constructor
        /// skips position 27, still counts as an active account.
        /// </summary>
        private bool blnAccountActiveField = true;
        
        /// <remarks/>
        public bool blnAccountActive {
            get {
                return this.blnAccountActiveField;
            }
            set {
                this.blnAccountActiveField = value;
            }
        }
        
        /// <remarks/>
        public bool blnChargeAccount {
            get {
                return this.blnChargeAccountField;
            }
            set {
                this.blnChargeAccountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnChargeAccountSpecified {
            // XmlIgnore keeps the flag itself out of the XML; it only decides whether
            // blnChargeAccount is emitted. The other Specified properties work the same way.
            get {
                return this.blnChargeAccountFieldSpecified;
            }
            set {
                this.blnChargeAccountFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool blnEZCap {
            get {
                return this.blnEZCapField;
            }
            set {
                this.blnEZCapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnEZCapSpecified {
            get {
                return this.blnEZCapFieldSpecified;
            }
            set {
                this.blnEZCapFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool blnHIPAA {
            get {
                return this.blnHIPAAField;
            }
            set {
                this.blnHIPAAField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnHIPAASpecified {
            get {
                return this.blnHIPAAFieldSpecified;
            }
            set {
                this.blnHIPAAFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool blnTaxExempt {
            get {
                return this.blnTaxExemptField;
            }
            set {
                this.blnTaxExemptField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime dDate {
            get {
                return this.dDateField;
            }
            set {
                this.dDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dDateSpecified {
            get {
                return this.dDateFieldSpecified;
            }
            set {
                this.dDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime dDateFilled {
            get {
                return this.dDateFilledField;
            }
            set {
                this.dDateFilledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dDateFilledSpecified {
            get {
                return this.dDateFilledFieldSpecified;
            }
            set {
                this.dDateFilledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal numBalance {
            get {
                return this.numBalanceField;
            }
            set {
                this.numBalanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numBalanceSpecified {
            get {
                return this.numBalanceFieldSpecified;
            }
            set {
                this.numBalanceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal numCost {
            get {
                return this.numCostField;
            }
            set {
                this.numCostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numCostSpecified {
            get {
                return this.numCostFieldSpecified;
            }
            set {
                this.numCostFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal numCreditLimit {
            get {
                return this.numCreditLimitField;
            }
            set {
                this.numCreditLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numCreditLimitSpecified {
            get {
                return this.numCreditLimitFieldSpecified;
            }
            set {
                this.numCreditLimitFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal numPatientResp {
            get {
                return this.numPatientRespField;
            }
            set {
                this.numPatientRespField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numPatientRespSpecified {
            get {
                return this.numPatientRespFieldSpecified;
            }
            set {
                this.numPatientRespFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal numTotalPrice {
            get {
                return this.numTotalPriceField;
            }
            set {
                this.numTotalPriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numTotalPriceSpecified {
            get {
                return this.numTotalPriceFieldSpecified;
            }
            set {
                this.numTotalPriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sAccount {
            get {
                return this.sAccountField;
            }
            set {
                this.sAccountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sAddress1 {
            get {
                return this.sAddress1Field;
            }
            set {
                this.sAddress1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sAddress2 {
            get {
                return this.sAddress2Field;
            }
            set {
                this.sAddress2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sCity {
            get {
                return this.sCityField;
            }
            set {
                this.sCityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sFirstName {
            get {
                return this.sFirstNameField;
            }
            set {
                this.sFirstNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sLastName {
            get {
                return this.sLastNameField;
            }
            set {
                this.sLastNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sLookupCode {
            get {
                return this.sLookupCodeField;
            }
            set {
                this.sLookupCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sMasterAccount {
            get {
                return this.sMasterAccountField;
            }
            set {
                this.sMasterAccountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sNDC {
            get {
                return this.sNDCField;
            }
            set {
                this.sNDCField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sPhone1 {
            get {
                return this.sPhone1Field;
            }
            set {
                this.sPhone1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sPhone2 {
            get {
                return this.sPhone2Field;
            }
            set {
                this.sPhone2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sQty {
            get {
                return this.sQtyField;
            }
            set {
                this.sQtyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sRefill {
            get {
                return this.sRefillField;
            }
            set {
                this.sRefillField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sRowID {
            get {
                return this.sRowIDField;
            }
            set {
                this.sRowIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sRx {
            get {
                return this.sRxField;
            }
            set {
                this.sRxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sState {
            get {
                return this.sStateField;
            }
            set {
                this.sStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sZip {
            get {
                return this.sZipField;
            }
            set {
                this.sZipField = value;
            }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build instances while
        /// deserializing; objects made this way have every string null, which
        /// To_Prescription_Request cannot handle for sRx and sRefill.
        /// </summary>
        [DebuggerNonUserCode()]
        public SendRx() {
        }

        /// <summary>
        /// Maps a split feed message by position: 0 Rx, 1 refill, 2 account, 3 fill date, 4 NDC, 6
        /// total price, 7 patient responsibility, 8 lookup code, 9 master account, 10 to 18 name,
        /// address and phones, 19 charge account, 20 date, 21 credit limit, 22 balance, 23 row id,
        /// 24 HIPAA, 25 EZCap, 26 cost, 27 account active, 28 tax exempt. fields needs at least 26
        /// elements, because index 25 is read unconditionally. A shorter array throws
        /// IndexOutOfRangeException, and null fields or settings throw NullReferenceException.
        /// </summary>
        public SendRx(string[] fields, AuditorSettings auditorSettings) {
            // Position 27 is optional. When it is absent, blnAccountActive keeps its initializer
            // value of true.
            if (fields.Length > 27) {
                blnAccountActive = fields[27].parseBoolean();
            }

            // The three flags are marked Specified even when parsing yields false, so a false
            // value still reaches the XML.
            blnChargeAccount = fields[19].parseBoolean();
            blnChargeAccountSpecified = true;
            blnEZCap = fields[25].parseBoolean();
            blnEZCapSpecified = true;
            blnHIPAA = fields[24].parseBoolean();
            blnHIPAASpecified = true;

            if (fields.Length > 28) {
                // Writes the backing field directly. With 28 or fewer elements, tax-exempt stays
                // false, which makes To_Prescription_Request mark the item taxable.
                blnTaxExemptField = fields[28].parseBoolean();
            }

            // "1/1/1900" has equal day and month, so DateTime.Parse gives the same date under both
            // month-first and day-first cultures. That date is the argument handed to parseDate
            // for this field.
            dDate = fields[20].parseDate(DateTime.Parse("1/1/1900"));
            dDateSpecified = true;
            // The fill date is parsed with DateTime.UtcNow as its argument, so the value tied to
            // an unparsable field can differ between runs.
            dDateFilled = fields[3].parseDate(DateTime.UtcNow);
            dDateFilledSpecified = true;
            numBalance = fields[22].parseDecimal(decimal.Zero);
            numBalanceSpecified = true;

            // Cost is flagged Specified only when position 26 exists. Otherwise numCost stays 0,
            // is left out of the XML, and still becomes LastCost "0.00" in the DTO.
            if (fields.Length > 26) {
                numCost = fields[26].parseDecimal(decimal.Zero);
                numCostSpecified = true;
            }

            numCreditLimit = fields[21].parseDecimal(decimal.Zero);
            numCreditLimitSpecified = true;
            numPatientResp = fields[7].parseDecimal(decimal.Zero);
            numPatientRespSpecified = true;
            numTotalPrice = fields[6].parseDecimal(decimal.Zero);
            numTotalPriceSpecified = true;
            sAccount = fields[2];
            sAddress1 = fields[12];
            sAddress2 = fields[13];
            sCity = fields[14];
            sFirstName = fields[10];
            sLastName = fields[11];
            // The raw lookup code goes through GetItemLookupCode with the AddCheckDigit setting.
            // Its result decides at the ItemNumber step whether the lookup code or the padded
            // Rx/refill number becomes the item number.
            sLookupCode = fields[8].GetItemLookupCode(auditorSettings.AddCheckDigit);
            sMasterAccount = fields[9];
            sNDC = fields[4];
            sPhone1 = fields[17];
            sPhone2 = fields[18];
            sQty = "1";
            sRefill = fields[1];
            // sRowID is kept on the object, but neither DTO builder reads it.
            sRowID = fields[23];
            sRx = fields[0];
            sState = fields[15];
            sZip = fields[16];
        }

        /// <summary>
        /// Builds the full active request first and then overwrites only Quantity (0) and
        /// RecordStatus ("DELETED"). Every other field matches what To_Prescription_Request would
        /// send, so changes there carry over to delete requests too.
        /// </summary>
        public Prescription_Request To_Delete_Prescription_Request(AuditorSettings auditorSettings) {
            Prescription_Request prescription_Request = To_Prescription_Request(auditorSettings);
            prescription_Request.Quantity = decimal.Zero;
            prescription_Request.RecordStatus = "DELETED";
            return prescription_Request;
        }

        /// <summary>
        /// Copies the stored properties into a new DTO, turns flags into "1"/"0" strings, and
        /// formats money as "N2" text. sRx and sRefill must be non-null, because PadLeft is called
        /// on both.
        /// </summary>
        public Prescription_Request To_Prescription_Request(AuditorSettings auditorSettings) {
            Prescription_Request prescription_Request = new Prescription_Request();
            prescription_Request.AccountBalance = numBalance;
            prescription_Request.Address1 = sAddress1;
            prescription_Request.Address2 = sAddress2;
            prescription_Request.City = sCity;
            prescription_Request.FirstName = sFirstName;
            prescription_Request.LastName = sLastName;
            prescription_Request.State = sState;
            prescription_Request.ZipCode = sZip;
            // AdjInsDate is fixed at 1900-01-01 whatever the record holds.
            prescription_Request.AdjInsDate = new DateTime(1900, 1, 1);
            prescription_Request.DEAClass = null;
            prescription_Request.Description = sRx;
            prescription_Request.CustomerCode = sAccount;
            prescription_Request.MasterCustomerID = sMasterAccount;
            // "N2" formats with the current culture's separators and two decimals. For example,
            // 1234.5 gives "1,234.50" under en-US. The same applies to LastCost, ListPrice and
            // MSRP.
            prescription_Request.CreditLimit = numCreditLimit.ToString("N2");
            prescription_Request.HIPAACompliant = blnHIPAA ? "1" : "0";
            prescription_Request.SafetyCapsIndicator = blnEZCap ? "1" : "0";
            prescription_Request.LastCost = numCost.ToString("N2");
            prescription_Request.ListPrice = numPatientResp.ToString("N2");
            prescription_Request.PMSLocationID = auditorSettings.PharmacyLocationKey;
            // Payment type 2 needs both a positive credit limit and the charge-account flag. A
            // charge account with limit 0, or a limit of 500 without the flag, both give 0.
            prescription_Request.PaymentTypeID = numCreditLimit > decimal.Zero && blnChargeAccount ? 2 : 0;
            prescription_Request.PhoneHome = sPhone1;
            prescription_Request.PhoneWork = sPhone2;
            prescription_Request.MSRP = numTotalPrice.ToString("N2");
            // Birthday takes dDate, parsed from position 20, so an unparsable date sends whatever
            // parseDate returned for it.
            prescription_Request.Birthday = dDate;
            // Left-padding to 9 and 3 characters lets the last-9 and last-3 substrings below
            // always have enough characters. For example, sRx "12345" becomes "000012345" and
            // sRefill "2" becomes "002".
            string paddedRx = sRx.PadLeft(9, '0');
            string paddedRefill = sRefill.PadLeft(3, '0');
            // A lookup code longer than 10 characters is used as-is. Otherwise the item number is
            // the last 9 Rx digits followed by the last 3 refill digits, for example
            // "000012345002". A longer value is cut from the left: sRx "1234567890" contributes
            // "234567890", and refill "1000" contributes "000".
            prescription_Request.ItemNumber = string.IsNullOrEmpty(sLookupCode) || sLookupCode.Length <= 10
                ? paddedRx.Substring(paddedRx.Length - 9) + paddedRefill.Substring(paddedRefill.Length - 3)
                : sLookupCode;
            prescription_Request.ItemTypeID = 14;
            prescription_Request.NDCNumber = sNDC;
            prescription_Request.Quantity = decimal.One;
            // Produces text such as "Rx #12345-2" from the unpadded values, while RxDetail below
            // holds the same pair without the prefix.
            prescription_Request.ReceiptDescription = "Rx #" + sRx + "-" + sRefill;
            prescription_Request.RecordStatus = "Active";
            prescription_Request.RxDetail = sRx + "-" + sRefill;
            prescription_Request.RxFillNumber = sRefill;
            prescription_Request.RxNumber = sRx;
            // The flag is inverted for the DTO: tax-exempt true sends 0, and false sends 1
            // (taxable).
            prescription_Request.TaxableIndicator = blnTaxExempt ? 0 : 1;
            return prescription_Request;
        }
    }
}
