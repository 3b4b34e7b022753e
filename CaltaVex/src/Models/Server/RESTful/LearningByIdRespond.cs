/*
 * Pairs a single learning with the learning category given as its parent.
 */
using CaltaVex.Models.Server.Learnings;

namespace CaltaVex.Models.Server.RESTful
{
	public class LearningByIdRespond
	{
		public Learning Learning { get; set; }
		public LearningCategory ParentCategory { get; set; }
	}
}
