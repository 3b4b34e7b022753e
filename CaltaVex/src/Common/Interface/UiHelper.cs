/*
 * Maps each UI label token to the text shown for it. Callers may replace UiNameDic with their own
 * wording, and GetName falls back to the built-in DefaultUiNameDic when no replacement is set or
 * when the replacement's entry for a token is blank.
 */
using CaltaVex.Models.Interface;
using System.Collections.Generic;

namespace CaltaVex.Common.Interface
{
    public static class UiHelper
    {
        public static readonly IDictionary<UiNameToken, string> DefaultUiNameDic = new Dictionary<UiNameToken, string>
        {
            {UiNameToken.Ticket, "Ticket"},
            {UiNameToken.Tickets, "Tickets"},

            {UiNameToken.Company, "Company"},
            {UiNameToken.Companies, "Companies"},

            {UiNameToken.Contact, "Contact"},
            {UiNameToken.Contacts, "Contacts"},

            {UiNameToken.Member, "Member"},
            {UiNameToken.Members, "Members"},

            {UiNameToken.Recommendation, "Recommendation"},
            {UiNameToken.Recommendations, "Recommendations"},

            {UiNameToken.Board, "Board"},
            {UiNameToken.Boards, "Boards"}
        };

        /// <summary>
        /// When set, it must hold an entry for every token that GetName is asked for. GetName reads
        /// it with the indexer, which on a standard Dictionary throws for a missing key rather than
        /// falling back.
        /// </summary>
        public static IDictionary<UiNameToken, string> UiNameDic { get; set; }

        public static string GetName(UiNameToken token)
        {
            string name = GetNameDic()[token];
            // An entry that is null, empty or whitespace in the custom dictionary is replaced by
            // the default text, for example a blank Ticket entry gives "Ticket".
            return string.IsNullOrWhiteSpace(name) ? DefaultUiNameDic[token] : name;
        }

        public static string GetNameLower(UiNameToken token)
        {
            return GetName(token).ToLowerInvariant();
        }

        public static IDictionary<UiNameToken, string> GetNameDic()
        {
            return UiNameDic ?? DefaultUiNameDic;
        }
    }
}
