namespace CaltaVex.Models.Server.Notifications
{
    /// <summary>
    /// A notification's type, one of the Constants.Type* values.
    /// </summary>
    public interface INotificationType
    {
        int Type { get; }
    }
}
