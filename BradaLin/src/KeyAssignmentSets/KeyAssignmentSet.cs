namespace BradaLin.KeyAssignmentSets
{
    /// <summary>
    /// The key assignments of one layout. KeyAssignmentsNumeric follows the order of the numeric
    /// keypad's buttons: 1 to 9, 0, minus, decimal point, colon.
    /// </summary>
    public class KeyAssignmentSet
    {
        private static readonly KeyAssignmentSet s_english = new KeyAssignmentSet(new KeyAssignment[]
        {
            Same('1', "One"),
            Same('2', "Two"),
            Same('3', "Three"),
            Same('4', "Four"),
            Same('5', "Five"),
            Same('6', "Six"),
            Same('7', "Seven"),
            Same('8', "Eight"),
            Same('9', "Nine"),
            Same('0', "Zero"),
            Same('-', "Minus"),
            Same('.', "Decimal point"),
            Same(':', "Colon")
        });

        //--------------------------------------------------
        private KeyAssignmentSet(KeyAssignment[] keyAssignmentsNumeric)
        {
            KeyAssignmentsNumeric = keyAssignmentsNumeric;
        }

        public KeyAssignment[] KeyAssignmentsNumeric { get; }

        //--------------------------------------------------
        /// <summary>
        /// The set of the given layout. English is the only layout, so Unspecified gets it too.
        /// </summary>
        public static KeyAssignmentSet For(VirtualKeyboardLayout layout)
        {
            return s_english;
        }

        //--------------------------------------------------
        // A key that types the same character with and without shift.
        private static KeyAssignment Same(char codePoint, string toolTip)
        {
            return new KeyAssignment(codePoint, codePoint, toolTip, toolTip);
        }
    }
}
