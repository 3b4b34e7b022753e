namespace CaltaVex.ViewModels
{
    public interface IIsBusy
    {
        bool IsBusy { get; }
    }
}
