/*
 * Plain menu data classes sharing the IMenuInfo Name and Icon; MenuGroupItem differs from
 * MenuGroup only by its integer GroupId.
 */
namespace CaltaVex.Models.Interface {
    public class MenuGroupItem : IMenuInfo {
        public int GroupId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
    }

    public class MenuGroup : IMenuInfo {
        public string Name { get; set; }
        public string Icon { get; set; }
    }
}
