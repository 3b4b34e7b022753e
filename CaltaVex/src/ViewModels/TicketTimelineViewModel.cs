using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using CaltaVex.Models.Server.Tickets;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The timeline tab of a ticket: its timeline entries ordered by time, oldest or newest first.
    /// </summary>
    public class TicketTimelineViewModel : Screen
    {
        private ICollection<TicketTimelineItem> _items;
        private bool _ascending;

        public TicketTimelineViewModel()
        {
            DisplayName = "Timeline";
        }

        public bool Ascending
        {
            get { return _ascending; }
            set
            {
                _ascending = value;
                NotifyOfPropertyChange(() => Ascending);
                NotifyOfPropertyChange(() => Timelines);
            }
        }

        /// <summary>
        /// A null list shows no entries.
        /// </summary>
        public IEnumerable<TicketTimelineItem> Timelines
        {
            get
            {
                if (_items == null) return Enumerable.Empty<TicketTimelineItem>();
                return Ascending
                    ? _items.OrderBy(t => t.Timestamp)
                    : _items.OrderByDescending(t => t.Timestamp);
            }
        }

        public void SetTimelines(ICollection<TicketTimelineItem> items)
        {
            _items = items;
            NotifyOfPropertyChange(() => Timelines);
        }
    }
}
