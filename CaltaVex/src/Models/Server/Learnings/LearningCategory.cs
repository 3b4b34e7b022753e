/*
 * Plain record for a learning category with display name, icon name and navigation and default
 * flags.
 */
using System;

namespace CaltaVex.Models.Server.Learnings
{
    public class LearningCategory
    {
        /// <summary>
        /// A shared zero-length array; since it has no slots, callers can return it without sharing
        /// any mutable element.
        /// </summary>
        public static readonly LearningCategory[] EmptyArray = new LearningCategory[0];

        public string Id { get; set; }

        public string DisplayName { get; set; }

        public bool IsAutoNavigate { get; set; }

        public bool IsDefaultCategory { get; set; }

        public String IconName { get; set; }
    }
}
