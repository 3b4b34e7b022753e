namespace CaltaVex.Models
{
    /// <summary>
    /// Set by a view while the mouse is over it.
    /// </summary>
    public interface IIsMouseOver
    {
        bool IsMouseOver { get; set; }
    }
}
