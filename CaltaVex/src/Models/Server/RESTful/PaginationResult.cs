/*
 * Generic page of results holding the items, the number skipped and a count that may be null.
 */
using System.Collections.Generic;

namespace CaltaVex.Models.Server.RESTful
{
  public class PaginationResult<TValue>
  {
    public ICollection<TValue> Data { get; set; }
    public int Skipped { get; set; }
    public int? Count { get; set; }
  }
}
