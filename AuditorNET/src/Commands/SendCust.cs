/*
 * Turns one 21-column customer line into an XML-serializable customer record and can convert that
 * record into a Patient_Request for the pharmacy API client. The array constructor parses the
 * flag, date and money columns through the shared extension methods and copies the text columns as
 * they are. It marks every value-type property as specified, so XmlSerializer writes each of them.
 * Element Order values equal the input column numbers, so the XML keeps the column order of the
 * source line. To_Patient_Request reads the filled properties and adds the pharmacy location key
 * from the settings it is given.
 */
using AuditorNET.Common.Extensions;
using AuditorNET.Common.Models;
using PharmAPIClient.Dtos;
using System;
using System.Xml.Serialization;

namespace AuditorNET.Commands
{
    /// <summary>
    /// Every serialized element below carries an explicit Order; XmlSerializer requires that once
    /// any element in a type uses Order, all of them do.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.datacontract.org/2004/07/CashRegister")]
    public class SendCust
    {

        /// <summary>
        /// Each bool, decimal and date field has a ...Specified partner. XmlSerializer writes the
        /// matching element only while that partner is true, and the array constructor sets all
        /// eight partners to true.
        /// </summary>
        private bool blnAccountActiveField;
        private bool blnAccountActiveFieldSpecified;

        private bool blnChargeAccountField;
        private bool blnChargeAccountFieldSpecified;

        private bool blnEZCapField;
        private bool blnEZCapFieldSpecified;

        private bool blnHIPAAField;
        private bool blnHIPAAFieldSpecified;

        private bool blnTaxExemptField;
        private bool blnTaxExemptFieldSpecified;

        /// <summary>
        /// Nullable, so an instance built with the parameterless constructor can leave it null;
        /// To_Patient_Request passes it on as Birthday unchanged.
        /// </summary>
        private System.Nullable<System.DateTime> dDOBField;
        private bool dDOBFieldSpecified;

        /// <summary>
        /// Column 13; sent on as AccountBalance without conversion.
        /// </summary>
        private decimal numARBalanceField;
        private bool numARBalanceFieldSpecified;

        /// <summary>
        /// Column 12. Together with blnChargeAccount it decides PaymentTypeID in
        /// To_Patient_Request.
        /// </summary>
        private decimal numCreditLimitField;
        private bool numCreditLimitFieldSpecified;

        /// <summary>
        /// Column 0; sent on as CustomerCode.
        /// </summary>
        private string sAccountField;

        private string sAddress1Field;

        private string sAddress2Field;

        private string sCityField;

        private string sFirstNameField;

        private string sLastNameField;

        private string sMasterAccountField;

        /// <summary>
        /// Column 17; sent on as Note.
        /// </summary>
        private string sPatientNotesField;

        /// <summary>
        /// sPhone1 and sPhone2 (columns 8 and 9) become PhoneHome and PhoneWork in the request.
        /// </summary>
        private string sPhone1Field;

        private string sPhone2Field;

        /// <summary>
        /// Column 20, the highest index read; serialized, but not copied into Patient_Request.
        /// </summary>
        private string sRowIDField;

        private string sStateField;

        private string sZipField;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor when deserializing; all
        /// Specified flags then start false.
        /// </summary>
        public SendCust()
        { }

        /// <summary>
        /// Requires at least 21 elements, because index 20 is read. A shorter array throws
        /// IndexOutOfRangeException, already on the first line if it has fewer than 20.
        /// </summary>
        public SendCust(string[] fields)
        {
            // Active if either the charge account column or the active column parses true, so a
            // charge account always counts as active. For example, column 10 true and column 19
            // false still gives true. The || short-circuits, so column 19 is not parsed at all
            // when column 10 is true.
            this.blnAccountActive = fields[10].parseBoolean() || fields[19].parseBoolean();
            this.blnAccountActiveSpecified = true;

            // Column 10 is read again, this time on its own, for the charge account flag.
            this.blnChargeAccount = fields[10].parseBoolean();
            this.blnChargeAccountSpecified = true;

            // Columns 16 and 15 feed EZCap and HIPAA, which To_Patient_Request sends as
            // SafetyCapsIndicator and HIPAACompliant.
            this.blnEZCap = fields[16].parseBoolean();
            this.blnEZCapSpecified = true;

            this.blnHIPAA = fields[15].parseBoolean();
            this.blnHIPAASpecified = true;

            // Column 18; kept only for the XML, because To_Patient_Request does not read it.
            this.blnTaxExempt = fields[18].parseBoolean();
            this.blnTaxExemptSpecified = true;

            // DateTime.Parse of the constant runs on every construction and uses the current
            // culture; the constant reads the same in month-first and day-first order.
            this.dDOB = fields[11].parseDate(DateTime.Parse("1/1/1900"));
            this.dDOBSpecified = true;

            // The balance comes from column 13 and the credit limit from column 12, the reverse of
            // the order these two lines appear in.
            this.numARBalance = fields[13].parseDecimal();
            this.numARBalanceSpecified = true;

            this.numCreditLimit = fields[12].parseDecimal();
            this.numCreditLimitSpecified = true;

            //  0 - sAccount            1 - sFirstName      2 - sLastname   3 - sAddress1       4- sAddress2    5 - sCity       6 - sState
            //  7 - sZip                8 - sPhone1         9 - sPhone2    10 - blnChargeAccount    11 - dDob      12 - numCreditLimit   
            //                          13 - numARBalance   14 - MasterAccount      15 - HIPAA   16 - EZCap      17 - PatientNotes      
            //  18 - TaxExempt         19 - Active              20 - sRowID 
            
            this.sAccount = fields[0];
            // The text columns are copied unparsed and untrimmed. A null entry stays null and,
            // because these elements have IsNullable = true, is written as a nil element.
            this.sAddress1 = fields[3];
            this.sAddress2 = fields[4];
            this.sCity = fields[5];
            this.sFirstName = fields[1];
            this.sLastName = fields[2];
            // The master account is column 14, between the numeric and flag columns, not next to
            // the account at column 0.
            this.sMasterAccount = fields[14];
            this.sPatientNotes = fields[17];
            this.sPhone1 = fields[8];
            this.sPhone2 = fields[9];
            this.sRowID = fields[20];
            this.sState = fields[6];
            this.sZip = fields[7];
        }

        /// <summary>
        /// Throws NullReferenceException if auditorSettings is null, because PharmacyLocationKey is
        /// read from it. blnAccountActive, blnTaxExempt and sRowID have no counterpart in the
        /// request and do not appear in it.
        /// </summary>
        public Patient_Request To_Patient_Request(AuditorSettings auditorSettings)
        {
            // Flags become 1 or 0. PaymentTypeID is 2 only for a charge account with a credit
            // limit above zero; a limit of 0 gives 0 even for a charge account. The email address
            // is always empty.
            return new Patient_Request()
            {
                AccountBalance = numARBalance,
                Address1 = sAddress1,
                Address2 = sAddress2,
                Birthday = dDOB,
                City = sCity,
                CreditLimit = numCreditLimit,
                CustomerCode = sAccount,
                EmailAddress = string.Empty,
                HIPAACompliant = blnHIPAA ? 1 : 0,
                FirstName = sFirstName,
                LastName = sLastName,
                MasterCustomerID = sMasterAccount,
                Note = sPatientNotes,
                PaymentTypeID = numCreditLimit > 0 && blnChargeAccount ? 2 : 0,
                PhoneHome = sPhone1,
                PhoneWork = sPhone2,
                PMSLocationID = auditorSettings.PharmacyLocationKey,
                SafetyCapsIndicator = blnEZCap ? 1 : 0,
                State = sState,
                ZipCode = sZip
            };
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false, Order = 19, ElementName = "blnAccountActive"  )]
        public bool blnAccountActive
        {
            // Order 19 puts this element after blnTaxExempt and before sRowID, matching column 19,
            // even though its value also depends on column 10.
            get
            {
                return this.blnAccountActiveField;
            }
            set
            {
                this.blnAccountActiveField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnAccountActiveSpecified
        {
            get
            {
                return this.blnAccountActiveFieldSpecified;
            }
            set
            {
                this.blnAccountActiveFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false, Order = 10, ElementName = "blnChargeAccount"  )]
        public bool blnChargeAccount
        {
            // Order 10 matches column 10, the same column that can also make blnAccountActive
            // true.
            get
            {
                return this.blnChargeAccountField;
            }
            set
            {
                this.blnChargeAccountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnChargeAccountSpecified
        {
            get
            {
                return this.blnChargeAccountFieldSpecified;
            }
            set
            {
                this.blnChargeAccountFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false, Order = 16, ElementName = "blnEZCap"  )]
        public bool blnEZCap
        {
            get
            {
                return this.blnEZCapField;
            }
            set
            {
                this.blnEZCapField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnEZCapSpecified
        {
            get
            {
                return this.blnEZCapFieldSpecified;
            }
            set
            {
                this.blnEZCapFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false, Order = 15, ElementName = "blnHIPAA"  )]
        public bool blnHIPAA
        {
            get
            {
                return this.blnHIPAAField;
            }
            set
            {
                this.blnHIPAAField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnHIPAASpecified
        {
            get
            {
                return this.blnHIPAAFieldSpecified;
            }
            set
            {
                this.blnHIPAAFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false, Order = 18, ElementName = "blnTaxExempt"  )]
        public bool blnTaxExempt
        {
            get
            {
                return this.blnTaxExemptField;
            }
            set
            {
                this.blnTaxExemptField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool blnTaxExemptSpecified
        {
            get
            {
                return this.blnTaxExemptFieldSpecified;
            }
            set
            {
                this.blnTaxExemptFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 11, ElementName = "dDOB"  )]
        public System.Nullable<System.DateTime> dDOB
        {
            get
            {
                return this.dDOBField;
            }
            set
            {
                this.dDOBField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dDOBSpecified
        {
            get
            {
                return this.dDOBFieldSpecified;
            }
            set
            {
                this.dDOBFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false, Order = 13, ElementName = "numARBalance"  )]
        public decimal numARBalance
        {
            get
            {
                return this.numARBalanceField;
            }
            set
            {
                this.numARBalanceField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numARBalanceSpecified
        {
            get
            {
                return this.numARBalanceFieldSpecified;
            }
            set
            {
                this.numARBalanceFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false, Order = 12, ElementName = "numCreditLimit"  )]
        public decimal numCreditLimit
        {
            get
            {
                return this.numCreditLimitField;
            }
            set
            {
                this.numCreditLimitField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numCreditLimitSpecified
        {
            get
            {
                return this.numCreditLimitFieldSpecified;
            }
            set
            {
                this.numCreditLimitFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 0, ElementName = "sAccount"  )]
        public string sAccount
        {
            get
            {
                return this.sAccountField;
            }
            set
            {
                this.sAccountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 3, ElementName = "sAddress1"  )]
        public string sAddress1
        {
            get
            {
                return this.sAddress1Field;
            }
            set
            {
                this.sAddress1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 4, ElementName = "sAddress2"  )]
        public string sAddress2
        {
            get
            {
                return this.sAddress2Field;
            }
            set
            {
                this.sAddress2Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 5, ElementName = "sCity"  )]
        public string sCity
        {
            get
            {
                return this.sCityField;
            }
            set
            {
                this.sCityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 1, ElementName = "sFirstName"  )]
        public string sFirstName
        {
            get
            {
                return this.sFirstNameField;
            }
            set
            {
                this.sFirstNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 2, ElementName = "sLastName"  )]
        public string sLastName
        {
            get
            {
                return this.sLastNameField;
            }
            set
            {
                this.sLastNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 14, ElementName = "sMasterAccount"  )]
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
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 17, ElementName = "sPatientNotes"  )]
        public string sPatientNotes
        {
            get
            {
                return this.sPatientNotesField;
            }
            set
            {
                this.sPatientNotesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 8, ElementName = "sPhone1"  )]
        public string sPhone1
        {
            get
            {
                return this.sPhone1Field;
            }
            set
            {
                this.sPhone1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 9, ElementName = "sPhone2"  )]
        public string sPhone2
        {
            get
            {
                return this.sPhone2Field;
            }
            set
            {
                this.sPhone2Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 20, ElementName = "sRowID"  )]
        public string sRowID
        {
            // Order 20 makes sRowID the last element written.
            get
            {
                return this.sRowIDField;
            }
            set
            {
                this.sRowIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 6, ElementName = "sState"  )]
        public string sState
        {
            get
            {
                return this.sStateField;
            }
            set
            {
                this.sStateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true, Order = 7, ElementName = "sZip"  )]
        public string sZip
        {
            get
            {
                return this.sZipField;
            }
            set
            {
                this.sZipField = value;
            }
        }
    }
}
