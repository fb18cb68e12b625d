namespace BradaLin
{
    /// <summary>
    /// The key layouts the keyboards can show. Unspecified means no choice was made.
    /// </summary>
    public enum VirtualKeyboardLayout
    {
        Unspecified,
        English
    }
}
