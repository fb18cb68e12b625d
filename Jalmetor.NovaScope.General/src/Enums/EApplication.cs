namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// target application
    /// </summary>
    public enum EApplication
    {
        /// <summary>
        /// Target is NovaScope
        /// </summary>
        NovaScope = 0,

        /// <summary>
        /// Target is CRT
        /// </summary>
        CRT,

        /// <summary>
        /// Target is GAT
        /// </summary>
        GAT,
    }
}
