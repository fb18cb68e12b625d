/*
 * Shows one shared on-screen numeric keypad window for whichever control gains focus with the
 * HasVirtualKeyboard attached property set. It edits a copy of that control's text in its own
 * example box and writes the result back when the keypad closes. The focus handlers call
 * ShowOrAttachTo, which highlights the control, snapshots its text and owner window, and creates
 * or reuses the shared instance through ShowIt. Static fields hold the keypad and the attached
 * control, so only one control is edited at a time, and attaching a new one first restores the
 * previous one. Key buttons route through KeyPressedCommand into Inject, which types into the
 * example box. OK, Cancel, Next, Previous, losing focus, and the host window closing or hiding all
 * end in Close, whose OnClosed copies the text back, runs the control's command if it is one, then
 * detaches the control.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.ComponentModel;

using JHLib;

using BradaLin.KeyAssignmentSets;

namespace BradaLin
{
    /// <summary>
    /// Interaction logic for VirtualKeyboardBsNumeric.xaml
    /// </summary>
    public partial class VirtualKeyboardBsNumeric : Window
    {
        #region "Constants"
        /// <summary>
        /// Base window height with the navigation row collapsed; FixNavigationRowHeight adds
        /// OriginalButtonHeight when Next or Previous is available, giving 577.
        /// </summary>
        private const double OriginalHeight = 500;
        private const double OriginalButtonHeight = 77;
        #endregion
        #region "Lifecycle"
        //--------------------------------------------------
        private bool _HasBeenSelfPositioned = false;
        /// <summary>
        /// Shared by every numeric key button: OnLoaded sets it as each button's Command with the
        /// matching KeyViewModel as parameter, and ExecuteKeyPressedCommand accepts either that
        /// view model or a string parameter.
        /// </summary>
        public static RoutedUICommand KeyPressedCommand = new RoutedUICommand();
        /// <summary>
        /// Applied to each new keypad in OnLoaded, and pushed straight to an open one by the
        /// KeyboardLayoutPreference setter.
        /// </summary>
        private static VirtualKeyboardLayout s_keyboardLayoutPreference = VirtualKeyboardLayout.English;
        private static CultureInfo s_culture = null;
        private static bool s_positionNextToControl = false;
        private static Brush _textControlBackground = null;
        /// <summary>
        /// The one keypad window: created by ShowIt, reused while it exists, and set back to null
        /// in OnClosed, so IsShown and later ShowIt calls can tell whether a keypad exists.
        /// </summary>
        private static VirtualKeyboardBsNumeric s_TheVirtualKeyboard;
        /// <summary>
        /// Keypad reference stored by ShowOrAttachTo and closed by the focus and host-window
        /// handlers; unlike s_TheVirtualKeyboard it is only cleared in OnLostFocus.
        /// </summary>
        private static VirtualKeyboardBsNumeric _virtualKeyboard = null;
        /// <summary>
        /// The control currently being edited, with its owner window in _textWindow; both are set
        /// in ShowOrAttachTo and cleared together in ResetTextControl.
        /// </summary>
        private static Control _textControl = null;
        private static Window _textWindow = null;

        private KeyboardViewModel _domain;
        private Button[] _keyboardButtons;

        private static VirtualKeyboardLayout _lastKeyboardLayoutWasSetTo;
        /// <summary>
        /// False until the content is first rendered, so the layout ComboBox's initial selection
        /// does not reapply key assignments while the window opens.
        /// </summary>
        private bool _isSensitive;
        private CommandBinding _backspaceCommandBinding;
        /// <summary>
        /// Together with _textControlBackground, saved in ShowOrAttachTo before the control is
        /// highlighted and restored in ResetTextControl.
        /// </summary>
        private static Thickness _textControlBorderThickness;
        /// <summary>
        /// Snapshot of the control's text when it was attached; it seeds the example box and is
        /// what Cancel writes back.
        /// </summary>
        private static string _textControlText;

        //--------------------------------------------------
        private VirtualKeyboardBsNumeric()
            : base()
        {
            try
            {
                _isSensitive = false;

                _domain = new KeyboardViewModel();

                InitializeComponent();

                this.LayoutUpdated += OnLayoutUpdated;
                this.Loaded += OnLoaded;
                this.ContentRendered += OnContentRendered;
                this.Closing += OnClosing;
                this.Closed += OnClosed;

                // Pins the window to the size given by its XAML so it cannot be resized;
                // FixNavigationRowHeight later moves MinHeight and MaxHeight together with Height.
                this.MinWidth = this.MaxWidth = this.Width;
                this.MinHeight = this.MaxHeight = this.Height;
            }
            catch (Exception x)
            {
                // A failure is only written to the console and not rethrown, so the caller still
                // gets a window.
                Console.WriteLine("Exception in VirtualKeyboard ctor: " + x.Message);
            }
        }

        public static VirtualKeyboardBsNumeric Instance
        {
            get { return s_TheVirtualKeyboard; }
        }

        //--------------------------------------------------
        public static VirtualKeyboardLayout KeyboardLayoutPreference
        {
            get { return s_keyboardLayoutPreference; }
            set
            {
                // With no keypad open the value waits for OnLoaded; with one open, both the view
                // model's selection and the key captions change at once.
                s_keyboardLayoutPreference = value;
                if (s_TheVirtualKeyboard != null)
                {
                    s_TheVirtualKeyboard._domain.SelectedKeyboardLayout = s_keyboardLayoutPreference;
                    s_TheVirtualKeyboard.SetKeyAssignmentsTo(s_keyboardLayoutPreference);
                }
            }
        }

        //--------------------------------------------------
        public static CultureInfo Culture
        {
            get { return s_culture; }
            set
            {
                // Stored for keypads created later and passed to SetCulture on the open one.
                s_culture = value;
                if (s_TheVirtualKeyboard != null)
                {
                    s_TheVirtualKeyboard.SetCulture(s_culture);
                }
            }
        }

        protected static bool IsShown
        {
            // True from the moment ShowIt creates the instance until OnClosed clears it.
            get { return s_TheVirtualKeyboard != null; }
        }

        public static VirtualKeyboardLayout LastKeyboardLayoutWasSetTo
        {
            get { return _lastKeyboardLayoutWasSetTo; }
            set { _lastKeyboardLayoutWasSetTo = value; }
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Runs at most once per window instance, because LayoutUpdated fires on every layout
            // pass.
            if (s_positionNextToControl && !_HasBeenSelfPositioned)
            {
                AdjustHeader();
                this.AlignToParent(true);
                _HasBeenSelfPositioned = true;
            }
        }

        //--------------------------------------------------
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Button order must match the index order of TheKeyViewModelsNumeric and of each
                // set's KeyAssignmentsNumeric, because button i is wired to view model i here and
                // view model i gets assignment i in AssignKeys; these 13 buttons need at least 13
                // view models.
                _keyboardButtons = new Button[]
                {
                                btnVK_1,
                                btnVK_2,
                                btnVK_3,
                                btnVK_4, 
                                btnVK_5,
                                btnVK_6,
                                btnVK_7,
                                btnVK_8,
                                btnVK_9,
                                btnVK_0,
                                btnVK_OEM_MINUS,
                                btnVK_OEM_PERIOD,
                                btnVK_OEM_COLON
                };

                for (int index = 0; index < _keyboardButtons.Length; index++)
                {
                    Button button = _keyboardButtons[index];
                    // Bind each button to the command, with the key view model as its CommandParameter
                    button.Command = KeyPressedCommand;
                    KeyViewModel vm = _domain.TheKeyViewModelsNumeric[index];
                    button.CommandParameter = vm;
                    vm.Button = button; // the viewmodel reciprocates
                }
                // Layout, key captions and culture are applied before DataContext is set, so
                // bindings first see the already configured view model.
                _domain.SelectedKeyboardLayout = s_keyboardLayoutPreference;
                SetKeyAssignmentsTo(s_keyboardLayoutPreference);
                SetCulture(s_culture);
                DataContext = _domain;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in VirtualKeyboard.OnLoaded: " + ex.Message);
            }
        }

        //--------------------------------------------------
        private void OnContentRendered(object sender, EventArgs e)
        {
            if (s_TheVirtualKeyboard != null)
            {
                _isSensitive = true; // so that when we open the current layout is not reset by the ComboBoxes's initial state
                // Fills the example box with the text snapshot taken at attach time and selects
                // all of it before focusing the box.
                s_TheVirtualKeyboard.txtExampleText.Text = _textControlText;
                s_TheVirtualKeyboard.txtExampleText.SelectAll();
                s_TheVirtualKeyboard.SetFocusOnExample();
            }
        }

        //--------------------------------------------------
        private void cbKeyboardLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reapplies key assignments only after first render, only for a real added item, and
            // never for the Unspecified layout; focus goes back to the host window in every case.
            if (_isSensitive && (e.AddedItems.Count > 0) && (e.AddedItems[0] != null) && (_domain.SelectedKeyboardLayout != VirtualKeyboardLayout.Unspecified))
            {
                SetKeyAssignmentsTo(_domain.SelectedKeyboardLayout);
            }
            this.SetFocusOnTarget();
        }

        //--------------------------------------------------
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.DoClear();
        }

        //--------------------------------------------------
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //--------------------------------------------------
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel restores the original: the box is emptied, the snapshot text is inserted, and
            // OnClosed then copies that back. With the control holding 12 and the box edited to
            // 125, the control ends up with 12 again.
            DoClear();
            Inject(_textControlText);
            this.Close();
        }

        //--------------------------------------------------
        public bool MustNextButtonBeVisible
        {
            get
            {
                // Besides answering, the getter resizes the window: the navigation row is shown
                // when either Next or Previous exists, so both visibility getters pass the same
                // value to FixNavigationRowHeight. Controls not implementing IVKNavigation get
                // neither button and no row.
                bool result = false;
                bool isPreviousAvail = false;
                if (_textControl is IVKNavigation navigable)
                {
                    result = navigable.NextElement != null;
                    isPreviousAvail = navigable.PreviousElement != null;
                }
                FixNavigationRowHeight(result || isPreviousAvail);
                return result;
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_textControl is IVKNavigation navigable)
            {
                // Close runs OnClosed, which writes the text back and clears _textControl.
                // navigable already holds the control, so navigation still reaches it, and the
                // current field is committed before focus moves on.
                this.Close();
                navigable.NavigateToNext();
            }
        }

        private void FixNavigationRowHeight(bool isNavigationRowVisible)
        {
            // Example: with navigation the height is 500 + 77 = 577 and the row is 77 high;
            // without it, 500 and 0.
            double height = OriginalHeight;
            double navigationRowHeight = 0;
            if (isNavigationRowVisible)
            {
                height = OriginalHeight + OriginalButtonHeight;
                navigationRowHeight = OriginalButtonHeight;
            }
            // The one-unit tolerance skips the write when the height already matches, since both
            // visibility getters call this each time they are read.
            if (Math.Abs(Height - height) > 1)
            {
                // Min, Max and Height move together because the constructor pinned Min and Max;
                // setting Height alone would be clamped back to the old size.
                MinHeight = MaxHeight = Height = height;
                NavigationRow.Height = new GridLength(navigationRowHeight);
            }
        }

        public bool MustPreviousButtonBeVisible
        {
            get
            {
                // Mirror of MustNextButtonBeVisible, with the roles of the two elements swapped.
                bool result = false;
                bool isNextAvail = false;
                if (_textControl is IVKNavigation navigable)
                {
                    result = navigable.PreviousElement != null;
                    isNextAvail = navigable.NextElement != null;
                }
                FixNavigationRowHeight(result || isNextAvail);
                return result;
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (_textControl is IVKNavigation navigable)
            {
                // As for Next, closing first writes the text back and detaches the control;
                // navigable keeps the reference that OnClosed clears.
                this.Close();
                navigable.NavigateToPrevious();
            }
        }

        //--------------------------------------------------
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Removes the backspace binding from the control before OnClosed releases it; the
            // field is cleared so the same binding is not removed twice.
            if (_textControl != null)
            {
                UIElement element = _textControl;
                if (element != null)
                {
                    if ((element.CommandBindings.Count > 0) && (_backspaceCommandBinding != null))
                    {
                        element.CommandBindings.Remove(_backspaceCommandBinding);
                        _backspaceCommandBinding = null;
                    }
                }
            }
        }

        //--------------------------------------------------
        private void OnClosed(object sender, EventArgs e)
        {
            // we're leaving, put the text into the attached control first
            CopyTextToControl(txtExampleText.Text);
            // let the control's command, if any, know
            this.ExecuteCommand();

            // Reset comes last: CopyTextToControl, CommitWhenDatagrid and ExecuteCommand all read
            // _textControl, which ResetTextControl sets to null.
            ResetTextControl();
            // Clearing the instance makes the next ShowIt build a fresh window, since a closed WPF
            // window cannot be shown again.
            s_TheVirtualKeyboard = null;
        }

        //--------------------------------------------------
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter accepts, Escape cancels and restores the original text, and Tab moves to the
            // next field; the handlers ignore their event arguments, so null is passed.
            switch (e.Key)
            {
                case Key.Return:
                    btnOK_Click(this, null);
                    break;
                case Key.Escape:
                    btnCancel_Click(this, null);
                    break;
                case Key.Tab:
                    btnNext_Click(this, null);
                    break;
            }
        }

        //--------------------------------------------------
        private static void OnTheKeyboardClosed(object sender, EventArgs e)
        {
            s_TheVirtualKeyboard = ShowIt(_textWindow);
        }
        #endregion

        #region "Public methods"
        //--------------------------------------------------
        public void SetCulture(CultureInfo culture)
        {
            if (culture == null)
            {
                return;
            }
            switch (culture.TwoLetterISOLanguageName)
            {
                case "es":
                    break;
                case "fr":
                    break;
                case "ru":
                    break;
                case "de":
                    break;
                case "nl":
                    break;
                default:
                    break;
            }
        }

        //--------------------------------------------------
        public void SetKeyAssignmentsTo(VirtualKeyboardLayout whichKeyboardLayout)
        {
            // Looks up the assignment set for the layout and copies it onto the key view models.
            AssignKeys(KeyAssignmentSet.For(whichKeyboardLayout));
        }
        #endregion

        #region "Control attachment"
        //--------------------------------------------------
        public static void ShowOrAttachTo(Control focusedControl)
        {
            try
            {
                // Only a different control is re-attached; refocusing the same control goes
                // straight to ShowIt, keeping the saved look and text snapshot.
                if (_textControl != focusedControl)
                {
                    // Unhooks the previous host window so its closing or hiding can no longer
                    // close this keypad.
                    if (_textWindow != null)
                    {
                        _textWindow.Closed -= TextWindow_Closed;
                        _textWindow.IsVisibleChanged -= TextWindow_IsVisibleChanged;
                    }

                    // Restores the previous control's border and background before the new
                    // control's values are saved, so the saved values are never the highlight.
                    ResetTextControl();

                    _textControl = focusedControl;
                    _textWindow = Window.GetWindow(_textControl);
                    _textWindow.Closed += TextWindow_Closed;
                    _textWindow.IsVisibleChanged += TextWindow_IsVisibleChanged;

                    _textControlBorderThickness = _textControl.BorderThickness;
                    _textControlBackground = _textControl.Background;

                    // Highlights the attached control with a 3-unit border and a light yellow
                    // background; the brush is frozen, making it read-only.
                    _textControl.BorderThickness = new Thickness(3);
                    _textControl.Background = new SolidColorBrush(Colors.LightYellow);
                    _textControl.Background.Freeze();

                    // Snapshot used by OnContentRendered to seed the example box and by Cancel to
                    // restore the control.
                    _textControlText = GetCurrentText();
                }
                // Called even for the same control, so the header, key availability and owner are
                // refreshed each time.
                _virtualKeyboard = ShowIt(_textWindow);
            }
            catch (Exception x)
            {
                Console.WriteLine("Exception in VirtualKeyboard.ShowOrAttachTo: " + x.Message);
            }
        }

        //--------------------------------------------------
        private static void TextWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the host window closes the keypad, which writes the text back through
            // OnClosed.
            if ((_textWindow.Visibility != Visibility.Visible) && (_virtualKeyboard != null))
            {
                _virtualKeyboard.Close();
            }
        }

        private static VirtualKeyboardBsNumeric ShowIt(Window targetWindow)
        {
            // Reuses the existing instance; Show runs only for a window not yet loaded, so later
            // calls just update the header, owner and startup position.
            if (s_TheVirtualKeyboard == null)
            {
                s_TheVirtualKeyboard = new VirtualKeyboardBsNumeric();
            }

            AdjustHeader();

            s_TheVirtualKeyboard.Owner = targetWindow;
            s_TheVirtualKeyboard.ShowActivated = false; // because this will remove Focus from the TextBox
            s_TheVirtualKeyboard.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (!s_TheVirtualKeyboard.IsLoaded)
            {
                s_TheVirtualKeyboard.Show();
            }

            return s_TheVirtualKeyboard;
        }

        private static void AdjustHeader()
        {
            // Only a VKTextBoxNumeric supplies header text and which of minus, decimal point and
            // colon are offered; other controls leave those three flags at their previous values
            // and get no header.
            bool hasHeaderText = false;
            if (_textControl is VKTextBoxNumeric vkTextBox)
            {
                s_TheVirtualKeyboard.txtHeaderText.Text = vkTextBox.KeyboardHeaderText;
                s_TheVirtualKeyboard.IsMinusAvailable = vkTextBox.IsMinusAvailable;
                s_TheVirtualKeyboard.IsDecimalPointAvailable = vkTextBox.IsDecimalPointAvailable;
                s_TheVirtualKeyboard.IsColonAvailable = vkTextBox.IsColonAvailable;
                hasHeaderText = !string.IsNullOrEmpty(s_TheVirtualKeyboard.txtHeaderText.Text);
            }

            // even for the IsEmpty case, we need to adjust the height as well!
            s_TheVirtualKeyboard.Height = hasHeaderText ? 330 : 300;
            s_TheVirtualKeyboard.txtHeaderText.Visibility = hasHeaderText ? Visibility.Visible : Visibility.Collapsed;
        }

        //--------------------------------------------------
        private static string GetCurrentText()
        {
            // TextBox is tested before the interface, so a TextBox that also implements
            // IInjectableControl is read through Text; unknown control types, and no control, give
            // an empty string.
            if (_textControl != null)
            {
                if (_textControl is TextBox tb)
                {
                    return tb.Text;
                }
                if (_textControl is ComboBox cb)
                {
                    return cb.Text;
                }
                if (_textControl is IInjectableControl ic)
                {
                    return ic.Text;
                }
            }
            return string.Empty;
        }

        private static int GetCurrentCaretPosition()
        {
            if (_textControl != null)
            {
                if (_textControl is TextBox tb)
                {
                    return tb.SelectionStart;
                }
                if (_textControl is ComboBox cb)
                {
                    return (cb.Template.FindName("PART_EditableTextBox", cb) as TextBox).SelectionStart;
                }
                if (_textControl is IInjectableControl ic)
                {
                    return ic.GetCurrentCaretPosition();
                }
            }
            return -1;
        }

        //--------------------------------------------------
        private static void CopyTextToControl(string text)
        {
            // Writes by control type: a TextBox has its Text replaced, a ComboBox has its
            // template's editable text box overwritten, and an IInjectableControl receives the
            // text through InsertText. Any other control is left as is, but a DataGrid row around
            // it is still committed.
            if (_textControl is TextBox tb)
            {
                tb.Text = text;
            }
            else if (_textControl is ComboBox cb)
            {
                (cb.Template.FindName("PART_EditableTextBox", cb) as TextBox).Text = text;
            }
            else if (_textControl is IInjectableControl ic)
            {
                ic.InsertText(text);
            }
            CommitWhenDatagrid();
        }

        //--------------------------------------------------
        private void ExecuteCommand()
        {
            // Only a control that is itself a command runs, and only when CanExecute with a null
            // parameter allows it.
            if (_textControl is ICommand command)
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        //--------------------------------------------------
        private static void CommitWhenDatagrid()
        {
            // Walks up the visual tree to the nearest DataGrid ancestor and commits its current
            // row edit, so the value just written back reaches the bound item; with no DataGrid
            // above, nothing happens.
            DependencyObject parent = VisualTreeHelper.GetParent(_textControl);
            while (parent != null)
            {
                if (parent is DataGrid grid)
                {
                    (parent as DataGrid).CommitEdit(DataGridEditingUnit.Row, true);
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return;
        }

        //--------------------------------------------------
        private static void ResetTextControl()
        {
            if (_textControl != null)
            {
                // A control implementing IVKHeaderText with ResetText set has its text emptied
                // when it is detached.
                if (_textControl is IVKHeaderText headerText && headerText.ResetText)
                {
                    headerText.Text = string.Empty;
                }
                // Puts back the border and background saved in ShowOrAttachTo.
                _textControl.BorderThickness = _textControlBorderThickness;
                _textControl.Background = _textControlBackground;

                // set the focus to the window, so that the control's LostFocus event is signalled
                bool wasFocusable = _textWindow.Focusable;
                // The window's Focusable setting is raised only for this call and then restored to
                // what it was.
                _textWindow.Focusable = true;
                FocusManager.SetFocusedElement(_textWindow, _textWindow);
                _textWindow.Focusable = wasFocusable;

                // Clearing both fields marks the keypad as detached, which ShowOrAttachTo's
                // comparison and the null checks elsewhere rely on.
                _textControl = null;
                _textWindow = null;
            }
        }
        #endregion

        #region "Keysymbol entry handling"
        //--------------------------------------------------
        protected void Inject(string sWhat)
        {
            // Typed keys and Cancel's restore both go through the example box's InsertText.
            txtExampleText.InsertText(sWhat);
        }

        //--------------------------------------------------
        private void Inject(KeyViewModel vm)
        {
            if (vm != null)
            {
                // The Enter key types the platform newline; every other key types its current code
                // point.
                if (vm == _domain.EnterKey)
                {
                    Inject(Environment.NewLine);
                }
                else
                {
                    Inject(vm.CodePoint.ToString());
                }
            }
            // Shift lock and any pending accent last for one key only and are released after each
            // key, even for a null view model.
            _domain.IsShiftLock = false;
            _domain.UsedAccent = KeyboardViewModel.Accents.None;
        }

        //--------------------------------------------------
        private void ExecuteKeyPressedCommand(object sender, ExecutedRoutedEventArgs args)
        {
            // The parameter is either a key's view model, set in OnLoaded, or a literal string; a
            // string is uppercased while shift or caps lock is on, and an empty or null string
            // types nothing.
            KeyViewModel keyViewModel = args.Parameter as KeyViewModel;
            if (keyViewModel != null)
            {
                Inject(keyViewModel);
            }
            else
            {
                string asString = args.Parameter as string;
                if ((asString != null) && (asString.Length > 0))
                {
                    if (_domain.IsShiftLock || _domain.IsCapsLock)
                    {
                        asString = asString.ToUpper();
                    }
                    Inject(asString);
                }
            }
            // Marks the command handled and returns focus to the example box, so the next key
            // press keeps typing there.
            args.Handled = true;
            SetFocusOnExample();
        }

        //--------------------------------------------------
        private void DoClear()
        {
            // Focus moves to the example box before it is emptied, so typing can resume at once.
            SetFocusOnExample();
            txtExampleText.Text = string.Empty;
        }
        #endregion

        #region "Utility"
        //--------------------------------------------------
        private void AssignKeys(KeyAssignmentSet keyAssignmentSet)
        {
            // Loops over the view models, so the set's numeric list must be at least that long;
            // view model i always gets assignment i.
            int count = _domain.TheKeyViewModelsNumeric.Length;
            for (int index = 0; index < count; index++)
            {
                KeyViewModel keyViewModel = _domain.TheKeyViewModelsNumeric[index];
                KeyAssignment keyAssignment = keyAssignmentSet.KeyAssignmentsNumeric[index];

                keyViewModel.IsLetter = keyAssignment.IsLetter;
                keyViewModel.UnshiftedCodePoint = (char)keyAssignment.UnshiftedCodePoint;
                keyViewModel.ShiftedCodePoint = (char)keyAssignment.ShiftedCodePoint;

                // Keys showing both glyphs stack the shifted one above the unshifted one on two
                // lines; with shifted _ and unshifted -, the text becomes __, a newline, then -.
                if (keyAssignment.IsToShowBothGlyphs)
                {
                    char unshifted = (char)keyAssignment.UnshiftedCodePoint;
                    char shifted = (char)keyAssignment.ShiftedCodePoint;
                    string both = $"{shifted}{Environment.NewLine}{unshifted}";
                    if (keyAssignment.ShiftedCodePoint == (char)0x5F) // underscore character
                    {
                        // WPF content treats a single underscore as an access-key marker and hides
                        // it, so doubling shows one underscore; Replace doubles every underscore
                        // in the text.
                        both = both.Replace("_", "__"); // make the underscore visually appear
                    }
                    keyViewModel.Text = both;
                }
                else
                {
                    // Otherwise Text is cleared, so no two-line caption remains from a previous
                    // layout.
                    keyViewModel.Text = null;
                }

                keyViewModel.UnshiftedToolTip = keyAssignment.UnshiftedToolTip;
                keyViewModel.ShiftedToolTip = keyAssignment.ShiftedToolTip;
                // An empty or missing font name clears the family, so a font from a previous
                // layout does not carry over.
                if (!string.IsNullOrEmpty(keyAssignment.FontFamilyName))
                {
                    keyViewModel.FontFamily = new FontFamily(keyAssignment.FontFamilyName);
                }
                else
                {
                    keyViewModel.FontFamily = null;
                }
            }
        }

        #region "Focus handling"
        //--------------------------------------------------
        private void SetFocusOnExample()
        {
            this.txtExampleText.Focus();
        }

        //--------------------------------------------------
        private void SetFocusOnTarget()
        {
            // Returns focus to the host window, not to the control itself; with no attached
            // control nothing happens.
            if (_textWindow != null)
            {
                _textWindow.Focus();
            }
        }
        #endregion
        #endregion

        #region "Attached dependency properties -- HasVirtualKeyboard"
        //--------------------------------------------------
        public static readonly DependencyProperty HasVirtualKeyboardProperty =
            DependencyProperty.RegisterAttached("HasVirtualKeyboard", typeof(bool), typeof(VirtualKeyboardBsNumeric),
                new UIPropertyMetadata(false, HasVirtualKeyboardPropertyChanged));

        //--------------------------------------------------
        public static bool GetHasVirtualKeyboard(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasVirtualKeyboardProperty);
        }

        //--------------------------------------------------
        public static void SetHasVirtualKeyboard(DependencyObject obj, bool value)
        {
            obj.SetValue(HasVirtualKeyboardProperty, value);
        }

        /// <summary>
        /// Defaults are true for minus and decimal point and false for colon; AdjustHeader
        /// overwrites all three from a VKTextBoxNumeric.
        /// </summary>
        public static readonly DependencyProperty IsMinusAvailableProperty =
                            DependencyProperty.Register("IsMinusAvailable",
                                                                 typeof(bool),
                                                                 typeof(VirtualKeyboardBsNumeric),
                                                                 new PropertyMetadata(true));

        public bool IsMinusAvailable
        {
            get { return (bool)GetValue(IsMinusAvailableProperty); }
            set { SetValue(IsMinusAvailableProperty, value); }
        }

        public static readonly DependencyProperty IsDecimalPointAvailableProperty =
                            DependencyProperty.Register("IsDecimalPointAvailable",
                                                                 typeof(bool),
                                                                 typeof(VirtualKeyboardBsNumeric),
                                                                 new PropertyMetadata(true));

        public bool IsDecimalPointAvailable
        {
            get { return (bool)GetValue(IsDecimalPointAvailableProperty); }
            set { SetValue(IsDecimalPointAvailableProperty, value); }
        }

        public static readonly DependencyProperty IsColonAvailableProperty =
                            DependencyProperty.Register("IsColonAvailable",
                                                                 typeof(bool),
                                                                 typeof(VirtualKeyboardBsNumeric),
                                                                 new PropertyMetadata(false));

        public bool IsColonAvailable
        {
            get { return (bool)GetValue(IsColonAvailableProperty); }
            set { SetValue(IsColonAvailableProperty, value); }
        }

        // PropertyChangedCallback call back static function for HasVirtualKeyboard attached property
        //--------------------------------------------------
        static void HasVirtualKeyboardPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Any FrameworkElement given the property as true gets the focus handlers; false
            // removes them. The keyboard then opens on GotFocus and closes on LostFocus.
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                // Handlers are always removed first, so setting the property to true twice does
                // not subscribe twice.
                element.GotFocus -= OnGotFocus;
                element.LostFocus -= OnLostFocus;
                if ((bool)e.NewValue)
                {
                    element.GotFocus += OnGotFocus;
                    element.LostFocus += OnLostFocus;
                }
            }
            if ((_textControl != null) && (_textControl == element) && !(bool)e.NewValue)
            {
                _textControl.GotFocus -= OnGotFocus;
                _textControl.LostFocus -= OnLostFocus;
            }
        }

        //--------------------------------------------------
        private static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (sender as TextBox);
            if ((textBox != null) && textBox.IsReadOnly)
            {
                // Do not pop up the virtual keybord when the text box is readonly
                return;
            }
            ShowOrAttachTo(sender as Control);
        }

        //--------------------------------------------------
        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Unhooks the host window first so its later closing or hiding cannot close a keypad
            // again; the keypad is then closed, which writes the text back.
            if (_textWindow != null)
            {
                _textWindow.Closed -= TextWindow_Closed;
                _textWindow.IsVisibleChanged -= TextWindow_IsVisibleChanged;
            }
            if (_virtualKeyboard != null)
            {
                _virtualKeyboard.Close();
                _virtualKeyboard = null;
            }
        }

        private static void TextWindow_Closed(object sender, EventArgs e)
        {
            // Closing the host window closes the keypad, so OnClosed still writes the edit back
            // while the control exists.
            if (_virtualKeyboard != null)
            {
                _virtualKeyboard.Close();
            }
        }
        #endregion
    }
}
