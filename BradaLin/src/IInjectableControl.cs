namespace BradaLin
{
    /// <summary>
    /// A keyboard target that is no TextBox or ComboBox. The keyboard reads its text on attach and
    /// hands it the edited text through InsertText when it closes.
    /// </summary>
    public interface IInjectableControl
    {
        string Text { get; }
        int GetCurrentCaretPosition();
        void InsertText(string text);
    }
}
