// Replacement for PharmAPI's request and response types, which can't be had here: only the
// members this project sets or reads, typed as its callers assign them.
using System;

namespace PharmAPIClient.Dtos
{
    public class Prescription_Request
    {
        public decimal AccountBalance { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public DateTime AdjInsDate { get; set; }
        public DateTime Birthday { get; set; }
        public string City { get; set; }
        public string CreditLimit { get; set; }
        public string CustomerCode { get; set; }
        public string DEAClass { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string HIPAACompliant { get; set; }
        public string ItemNumber { get; set; }
        public int ItemTypeID { get; set; }
        public string LastCost { get; set; }
        public string LastName { get; set; }
        public string ListPrice { get; set; }
        public string MasterCustomerID { get; set; }
        public string MSRP { get; set; }
        public string NDCNumber { get; set; }
        public int PaymentTypeID { get; set; }
        public string PhoneHome { get; set; }
        public string PhoneWork { get; set; }
        public string PMSLocationID { get; set; }
        public decimal Quantity { get; set; }
        public string ReceiptDescription { get; set; }
        public string RecordStatus { get; set; }
        public string RxDetail { get; set; }
        public string RxFillNumber { get; set; }
        public string RxNumber { get; set; }
        public string SafetyCapsIndicator { get; set; }
        public string State { get; set; }
        public int TaxableIndicator { get; set; }
        public string ZipCode { get; set; }
    }

    public class Prescription_Response
    {
        public string Status { get; set; }
    }

    public class Patient_Request
    {
        public decimal AccountBalance { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public DateTime? Birthday { get; set; }
        public string City { get; set; }
        public decimal CreditLimit { get; set; }
        public string CustomerCode { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public int HIPAACompliant { get; set; }
        public string LastName { get; set; }
        public string MasterCustomerID { get; set; }
        public string Note { get; set; }
        public int PaymentTypeID { get; set; }
        public string PhoneHome { get; set; }
        public string PhoneWork { get; set; }
        public string PMSLocationID { get; set; }
        public int SafetyCapsIndicator { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
    }

    public class Patient_Response
    {
        public string Status { get; set; }
    }
}
