namespace CaltaVex.Models
{
    /// <summary>
    /// Whether the directory profile has been looked up yet, and whether it was found.
    /// </summary>
    public enum ActiveDirectoryStatus
    {
        Initial,
        NoActiveDirectory,
        HaveActiveDirectory
    }
}
