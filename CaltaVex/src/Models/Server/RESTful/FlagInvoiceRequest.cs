/*
 * Request data flagging an invoice by number and entity id with a note.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class FlagInvoiceRequest
    {
        public string InvoiceNum { get; set; }

        public string EntityId { get; set; }

        public string Note { get; set; }
    }
}
