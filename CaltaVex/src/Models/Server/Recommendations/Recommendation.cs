/*
 * Plain record for one recommendation: summary, contact, details, quote link, status, last update
 * time and its line items, plus separate closed, lost and won flags that this class does not
 * reconcile.
 */
using System;
using System.Collections.Generic;

namespace CaltaVex.Models.Server.Recommendations
{
    public class Recommendation
    {
        public string EntityId { get; set; }

        public string Summary { get; set; }

        public string ContactName { get; set; }

        public string Details { get; set; }

        public string QuoteLink { get; set; }

        public string Status { get; set; }

        public DateTime? LastUpdate { get; set; }

        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns a list.
        /// </summary>
        public IList<RecommendationLineItem> RecommendationLineItems { get; set; }

        public bool IsClosed { get; set; }

        public bool IsLost { get; set; }

        public bool IsWon { get; set; }
    }
}
