namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The parent of a ChatInviteViewModel, which removes the invite once it is answered.
    /// </summary>
    public interface IChatInviteContainer
    {
        void RemoveInvite(ChatInviteViewModel target);
    }
}
