namespace CaltaVex.Models.Interface
{
    /// <summary>
    /// Keys of the renamable labels (UiHelper). 0 is no token: ServerConfig drops entries with it.
    /// </summary>
    public enum UiNameToken
    {
        Ticket = 1,
        Tickets,
        Company,
        Companies,
        Contact,
        Contacts,
        Member,
        Members,
        Recommendation,
        Recommendations,
        Board,
        Boards
    }
}
