namespace BradaLin
{
    /// <summary>
    /// A keyboard target with neighbouring fields: the keyboard shows Next and Previous buttons for
    /// the ones that are not null and moves on through NavigateToNext and NavigateToPrevious.
    /// </summary>
    public interface IVKNavigation
    {
        object NextElement { get; }
        object PreviousElement { get; }
        void NavigateToNext();
        void NavigateToPrevious();
    }
}
