/*
 * Plain property holders for chat, daily and date-header sections and for broadcast links in a
 * flow document. TempDailyHistory holds the Section blocks for one date, in a list that starts
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace CaltaVex.Controls
{
	public class ChatSectionTag
	{
		public string Key { get; set; }

		public DateTime Last { get; set; }
	}

	public class DailySectionTag
	{
		public string DateKey { get; set; }
	}

	public class DateHeaderTag
	{
		public DateTime Date { get; set; }
	}

	public class TempDailyHistory
	{
		public DateTime Date { get; set; }

		public List<Section> Sections { get; set; }

		public TempDailyHistory()
		{
			Sections = new List<Section>();
		}
	}

	public class BroadcastLink
	{
		public string LinkText { get; set; }

		public string Token { get; set; }

		public object BroadcastObj { get; set; }
	}
}
