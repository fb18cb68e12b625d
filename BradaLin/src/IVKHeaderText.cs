namespace BradaLin
{
    /// <summary>
    /// A keyboard target whose text the keyboard empties when it closes, if ResetText is set.
    /// </summary>
    public interface IVKHeaderText
    {
        bool ResetText { get; }
        string Text { set; }
    }
}
