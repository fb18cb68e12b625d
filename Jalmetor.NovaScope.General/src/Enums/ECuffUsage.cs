namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enumeration lists possible cuff usage values for the measurement intervals.
    /// </summary>
    public enum ECuffUsage
    {
        /// <summary>
        /// Second cuff was active at the time.
        /// </summary>
        Cuff2 = -2,

        /// <summary>
        /// First cuff was active at the time.
        /// </summary>
        Cuff1 = -1,

        /// <summary>
        /// Cuff state is unknown or irrelevant.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Switch interval is set to automatic once a minute.
        /// </summary>
        Switch1Min = 1,

        /// <summary>
        /// Switch interval is set to automatic every 5 minutes.
        /// </summary>
        Switch5Min = 5,

        /// <summary>
        /// Switch interval is set to automatic every 10 minutes.
        /// </summary>
        Switch10Min = 10,

        /// <summary>
        /// Switch interval is set to automatic every 15 minutes.
        /// </summary>
        Switch15Min = 15,

        /// <summary>
        /// Switch interval is set to automatic every 20 minutes.
        /// </summary>
        Switch20Min = 20,

        /// <summary>
        /// Switch interval is set to automatic every 25 minutes.
        /// </summary>
        Switch25Min = 25,

        /// <summary>
        /// Switch interval is set to automatic every 30 minutes.
        /// </summary>
        Switch30Min = 30,

        /// <summary>
        /// Switch interval is set to automatic every 35 minutes.
        /// </summary>
        Switch35Min = 35,

        /// <summary>
        /// Switch interval is set to automatic every 40 minutes.
        /// </summary>
        Switch40Min = 40,

        /// <summary>
        /// Switch interval is set to automatic every 45 minutes.
        /// </summary>
        Switch45Min = 45,

        /// <summary>
        /// Switch interval is set to automatic every 50 minutes.
        /// </summary>
        Switch50Min = 50,

        /// <summary>
        /// Switch interval is set to automatic every 55 minutes.
        /// </summary>
        Switch55Min = 55,

        /// <summary>
        /// Switch interval is set to automatic every 60 minutes.
        /// </summary>
        Switch60Min = 60,

        /// <summary>
        /// Switch interval is set to automatic every 75 minutes.
        /// </summary>
        Switch75Min = 75,

        /// <summary>
        /// Switch interval is set to automatic every 90 minutes.
        /// </summary>
        Switch90Min = 90,

        /// <summary>
        /// Switch interval is set to automatic every 105 minutes.
        /// </summary>
        Switch105Min = 105,

        /// <summary>
        /// Switch interval is set to automatic every 120 minutes.
        /// </summary>
        Switch120Min = 120,

        /// <summary>
        /// Switch interval is set to automatic every 150 minutes.
        /// </summary>
        Switch150Min = 150,

        /// <summary>
        /// Switch interval is set to automatic every 180 minutes.
        /// </summary>
        Switch180Min = 180,

        /// <summary>
        /// Switch interval is set to automatic every 210 minutes.
        /// </summary>
        Switch210Min = 210,

        /// <summary>
        /// Switch interval is set to automatic every 4 hours.
        /// </summary>
        Switch240Min = 239,   // The max possible value is 255 (one byte) but legcay N7 software does not have more than 239.
    }
}
