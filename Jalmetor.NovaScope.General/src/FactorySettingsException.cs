namespace Jalmetor.NovaScope.General;

/// <summary>
/// The factory settings could not be loaded; the program cannot start without them.
/// </summary>
public class FactorySettingsException : Exception
{
    public FactorySettingsException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
