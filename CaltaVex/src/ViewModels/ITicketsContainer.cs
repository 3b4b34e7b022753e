namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The parent of a TicketViewModel, told when the ticket is deactivated.
    /// </summary>
    public interface ITicketsContainer
    {
        void TicketDeactivated();
    }
}
