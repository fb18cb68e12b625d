namespace BradaLin
{
    /// <summary>
    /// State of the keyboard: its keys, the chosen layout and the shift, caps lock and accent
    /// state. Shift lock and accent last for one key (VirtualKeyboardBsNumeric.Inject clears them).
    /// </summary>
    public class KeyboardViewModel
    {
        /// <summary>
        /// Number of keys of the numeric keypad: 1 to 9, 0, minus, decimal point, colon.
        /// </summary>
        private const int NumericKeyCount = 13;

        public enum Accents
        {
            None
        }

        //--------------------------------------------------
        public KeyboardViewModel()
        {
            TheKeyViewModelsNumeric = new KeyViewModel[NumericKeyCount];
            for (int index = 0; index < NumericKeyCount; index++)
            {
                TheKeyViewModelsNumeric[index] = new KeyViewModel(this);
            }
            EnterKey = new KeyViewModel(this);
        }

        /// <summary>
        /// In the order of the keypad's buttons and of KeyAssignmentSet.KeyAssignmentsNumeric.
        /// </summary>
        public KeyViewModel[] TheKeyViewModelsNumeric { get; }
        /// <summary>
        /// Types a new line instead of a character.
        /// </summary>
        public KeyViewModel EnterKey { get; }
        public VirtualKeyboardLayout SelectedKeyboardLayout { get; set; }
        public bool IsShiftLock { get; set; }
        public bool IsCapsLock { get; set; }
        public Accents UsedAccent { get; set; }
    }
}
