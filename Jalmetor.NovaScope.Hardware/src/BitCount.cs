namespace Jalmetor.NovaScope.Hardware
{
    internal static class BitCount
    {
        #region Fields

        #region Private Fields

        /// <summary>
        /// Number of set bits for every 16-bit value.
        /// </summary>
        private static readonly int[] LookupTable;

        #endregion Private Fields

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="BitCount"/> class.
        /// <remarks>
        /// Creates the lookup table. Each entry is built from an earlier entry:
        /// a value in a block that starts at a power of two has one bit more
        /// than the matching value counted from zero.
        /// </remarks> </summary>
        static BitCount()
        {
            LookupTable = new int[1 << 16];
            // Both start at -1 so the first pass takes the reset branch and opens the block at 1.
            int b1 = -1;
            int b2 = -1;

            for (int i = 1; i < (1 << 16); i++)
            {
                // A new power of two is reached: restart the copy from zero.
                if (b1 == b2)
                {
                    b1 = 0;
                    b2 = i;
                }
                // A value i in the block starting at b2 equals b2 plus b1, so it has one bit more
                // than b1. For example, 6 is 4 + 2, which gives LookupTable[2] + 1 = 2.
                LookupTable[i] = LookupTable[b1] + 1;

                b1 += 1;
            }
        }

        #endregion Constructors

        #region Methods

        #region Public Methods

        public static int GetBitCount(ushort mask)
        {
            return LookupTable[mask & 0xFFFF];
        }

        public static int GetBitCount(uint mask)
        {
            // Counts each 16-bit half separately and adds them. For example, 0x00010003 gives 1 +
            // 2 = 3.
            return LookupTable[mask & 0xFFFF] + LookupTable[(mask >> 16) & 0xFFFF];
        }

        #endregion Public Methods

        #endregion Methods
    }
}
