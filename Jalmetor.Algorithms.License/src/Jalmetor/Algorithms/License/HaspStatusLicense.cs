namespace Jalmetor.Algorithms.License
{
    /// <summary>
    /// Return codes of the native finGetLicense; any code but Success is only logged.
    /// </summary>
    public enum HaspStatusLicense
    {
        Success = 0,
    }
}
