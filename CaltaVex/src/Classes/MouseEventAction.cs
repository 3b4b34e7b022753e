namespace CaltaVex.Classes
{
    /// <summary>
    /// Which mouse event a MousePressTrigger listens to.
    /// </summary>
    public enum MouseEventAction
    {
        MouseUp,
        MouseDown
    }
}
