namespace CaltaVex.Views
{
    /// <summary>
    /// A view that asks the user to confirm; true when confirmed.
    /// </summary>
    public interface IPopupConfirm
    {
        bool PopupConfirm(string caption, string message);
    }
}
