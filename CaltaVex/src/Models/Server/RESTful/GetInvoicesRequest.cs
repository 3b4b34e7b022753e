/*
 * Invoice list request implementing IPaginationRequest through Take and Skip, with an optional
 * paid filter and a NoCount switch.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class GetInvoicesRequest : IPaginationRequest
    {
        /// <summary>
        /// Nullable, so the request can leave the paid state unset as well as true or false.
        /// </summary>
        public bool? IsPaid { get; set; }

        public bool NoCount { get; set; }

        public int Take { get; set; }

        public int Skip { get; set; }
    }
}
