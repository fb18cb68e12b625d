namespace BradaLin.KeyAssignmentSets
{
    /// <summary>
    /// What one key of a layout types: its unshifted and shifted characters, their tool tips, and
    /// the font to draw them in (null for the default font).
    /// </summary>
    public class KeyAssignment
    {
        //--------------------------------------------------
        public KeyAssignment(int unshiftedCodePoint, int shiftedCodePoint, string unshiftedToolTip, string shiftedToolTip,
                             bool isLetter = false, bool isToShowBothGlyphs = false, string fontFamilyName = null)
        {
            UnshiftedCodePoint = unshiftedCodePoint;
            ShiftedCodePoint = shiftedCodePoint;
            UnshiftedToolTip = unshiftedToolTip;
            ShiftedToolTip = shiftedToolTip;
            IsLetter = isLetter;
            IsToShowBothGlyphs = isToShowBothGlyphs;
            FontFamilyName = fontFamilyName;
        }

        /// <summary>
        /// A letter follows caps lock as well as shift.
        /// </summary>
        public bool IsLetter { get; }
        /// <summary>
        /// The key face shows the shifted glyph above the unshifted one.
        /// </summary>
        public bool IsToShowBothGlyphs { get; }
        public int UnshiftedCodePoint { get; }
        public int ShiftedCodePoint { get; }
        public string UnshiftedToolTip { get; }
        public string ShiftedToolTip { get; }
        public string FontFamilyName { get; }
    }
}
