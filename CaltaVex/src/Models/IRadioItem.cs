using Caliburn.Micro;

namespace CaltaVex.Models
{
    /// <summary>
    /// An option of a RadioGroup; the group sets itself as Parent and calls ChangeSelected on
    /// every option when one is selected.
    /// </summary>
    public interface IRadioItem<T> : IChild<RadioGroup<T>> where T : class, IRadioItem<T>
    {
        void ChangeSelected(bool selected);
    }
}
