using System.Collections.Generic;

namespace CaltaVex.Models.Interface
{
    /// <summary>
    /// Menu groups and items keyed by token, with the version tag of the set.
    /// </summary>
    public interface IUiSettings
    {
        string ETag { get; }
        IList<TokenValuePair<int, MenuGroup>> MenuGroups { get; }
        IList<TokenValuePair<int, MenuGroupItem>> MenuItems { get; }
    }
}
