namespace CaltaVex.Common.LowLevelHooks
{
    /// <summary>
    /// A Windows hook that can be installed and removed.
    /// </summary>
    public interface IHook
    {
        void Hook();

        void Unhook();
    }
}
