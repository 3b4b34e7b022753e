namespace CaltaVex.Models.Server.Tickets
{
    /// <summary>
    /// Kind of a ticket timeline entry; Now marks the present moment in the timeline.
    /// </summary>
    public enum TimelineItemStates
    {
        New,
        ClientUpdate,
        WorkedOn,
        NextAction,
        Now,
        Closed
    }
}
