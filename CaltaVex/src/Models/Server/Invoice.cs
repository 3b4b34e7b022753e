/*
 * Plain data record for one invoice: number, dates, amount, billing type, type name and paid
 * state.
 */
using System;

namespace CaltaVex.Models.Server
{
    public class Invoice
    {
        public int Id { get; set; }

        public string InvoiceNumber { get; set; }

        public DateTime InvoiceDate { get; set; }

        public decimal InvoiceAmount { get; set; }

        /// <summary>
        /// A single char, not a string, so any billing type code held here is exactly one character
        /// long.
        /// </summary>
        public char BillingTypeId { get; set; }

        public string InvoiceType { get; set; }

        public DateTime DueDate { get; set; }

        public bool IsPaid { get; set; }
    }
}
