/*
 * Edits a deep-breathing step through five linked values: inhale and exhale time in seconds,
 * inspiration and expiration ratios, and breaths per minute. Each value is a dependency property
 * whose change callback checks its range and sets a matching error flag, and each flag's own
 * callback fills or clears a localized error text. A valid time change recomputes ratios and
 * breath rate in SetRatioToTimes; a valid ratio or rate change recomputes both times in
 * SetTimesToRatio. The shared isSetLockFree flag stops these two from triggering each other
 * through the callbacks. When no flag is set, times go back to the bound step details in
 * milliseconds, and the six-breath minimum and the breath count within StepDuration are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Dialogs
{
    public partial class StepSettingsPartDeepBreathing : UserControl
    {
        /// <summary>
        /// Allowed breaths per minute, inclusive; a value outside 3..12 only raises the error flag.
        /// </summary>
        private const int MinBreathFrequency = 3;
        private const int MaxBreathFrequency = 12;
        /// <summary>
        /// Both ratios share the range 1..2: the shorter phase always gets 1 and the longer gets
        /// longer divided by shorter, so a phase may be at most twice the other.
        /// </summary>
        private const double MinInspirationRatio = 1;
        private const double MaxInspirationRatio = 2;
        private const double MinExpirationRatio = 1;
        private const double MaxExpirationRatio = 2;

        /// <summary>
        /// Times are held here in seconds, while the step details store milliseconds; the default
        /// of 5 does not run the callback, which fires only on a real change.
        /// </summary>
        public static readonly DependencyProperty InhaleTimeProperty = DependencyProperty.Register(nameof(InhaleTime),
            typeof(double), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata((double)5, OnInhaleTimePropertyChanged));
        public static readonly DependencyProperty IsInhaleTimeInErrorProperty = DependencyProperty.Register(nameof(IsInhaleTimeInError),
            typeof(bool), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(false, OnIsInhaleTimeInErrorPropertyChanged));
        public static readonly DependencyProperty ExhaleTimeProperty = DependencyProperty.Register(nameof(ExhaleTime),
            typeof(double), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata((double)5, OnExhaleTimePropertyChanged));
        public static readonly DependencyProperty IsExhaleTimeInErrorProperty = DependencyProperty.Register(nameof(IsExhaleTimeInError),
            typeof(bool), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(false, OnIsExhaleTimeInErrorPropertyChanged));
        /// <summary>
        /// -1 lies outside the ratio range; SetRatioToTimes replaces it as soon as a step is bound.
        /// </summary>
        public static readonly DependencyProperty InspirationProperty = DependencyProperty.Register(nameof(Inspiration),
            typeof(double), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata((double)-1, OnInspirationPropertyChanged));
        public static readonly DependencyProperty IsInspirationInErrorProperty = DependencyProperty.Register(nameof(IsInspirationInError),
            typeof(bool), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(false, OnIsInspirationInErrorPropertyChanged));
        public static readonly DependencyProperty ExpirationProperty = DependencyProperty.Register(nameof(Expiration),
            typeof(double), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata((double)-1, OnExpirationPropertyChanged));
        public static readonly DependencyProperty IsExpirationInErrorProperty = DependencyProperty.Register(nameof(IsExpirationInError),
            typeof(bool), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(false, OnIsExpirationInErrorPropertyChanged));
        /// <summary>
        /// 0 is below MinBreathFrequency; like the ratios it is overwritten when a step is loaded.
        /// </summary>
        public static readonly DependencyProperty BreathsPerMinuteProperty = DependencyProperty.Register(nameof(BreathsPerMinute),
            typeof(int), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(0, OnBreathsPerMinutePropertyChanged));
        public static readonly DependencyProperty IsBreathsPerMinuteInErrorProperty = DependencyProperty.Register(nameof(IsBreathsPerMinuteInError),
            typeof(bool), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(false, OnIsBreathsPerMinuteInErrorPropertyChanged));
        /// <summary>
        /// Its callback resets it to the step's stored Duration; that set raises at most one more
        /// callback, which sees an equal value and stops.
        /// </summary>
        public static readonly DependencyProperty MinimalStepDurationProperty = DependencyProperty.Register(nameof(MinimalStepDuration),
            typeof(TimeSpan), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(TimeSpan.Zero, OnMinimalStepDurationPropertyChanged));
            /// <summary>
            /// Set from outside through its public setter; each change recounts how many whole
            /// breaths fit in the step.
            /// </summary>
            public static readonly DependencyProperty StepDurationProperty = DependencyProperty.Register( "StepDuration",
            typeof(TimeSpan), typeof(StepSettingsPartDeepBreathing), new PropertyMetadata(TimeSpan.Zero, OnStepDurationPropertyChanged));

        /// <summary>
        /// Null unless the DataContext is a ManeuverStepSettings whose StepDetails is a
        /// DeepBreathingStepDetails; every callback checks it, so nothing is validated or written
        /// while no step is bound.
        /// </summary>
        private DeepBreathingStepDetails typedDataContext;
        /// <summary>
        /// False while SetRatioToTimes or SetTimesToRatio runs; the values they set raise callbacks
        /// that would call the other method, and this flag makes that inner call return at once
        /// instead of looping and overwriting the values just typed.
        /// </summary>
        private bool isSetLockFree = true;
        /// <summary>
        /// True while a newly bound step is being shown; the stored times are then only read, not
        /// written back.
        /// </summary>
        private bool isLoadingDataContext;
        
        public StepSettingsPartDeepBreathing()
        {
            this.InitializeComponent();
            this.DataContextChanged += StepSettingsPartDeepBreathing_DataContextChanged;
        }
        
        /// <summary>
        /// Min and max are in milliseconds; both ranges are null while no step is bound.
        /// </summary>
        public SettingsValueMinMax<int> InhaleTimeRange => this.typedDataContext?.InhaleTime;
        public SettingsValueMinMax<int> ExhaleTimeRange => this.typedDataContext?.ExhaleTime;
        
        public double InhaleTime
        {
            get => (double)this.GetValue(InhaleTimeProperty);
            private set => this.SetValue(InhaleTimeProperty, value);
        }

        public bool IsInhaleTimeInError
        {
            get => (bool)this.GetValue(IsInhaleTimeInErrorProperty);
            private set => this.SetValue(IsInhaleTimeInErrorProperty, value);
        }

        public double ExhaleTime
        {
            get => (double)this.GetValue(ExhaleTimeProperty);
            private set => this.SetValue(ExhaleTimeProperty, value);
        }

        public bool IsExhaleTimeInError
        {
            get => (bool)this.GetValue(IsExhaleTimeInErrorProperty);
            private set => this.SetValue(IsExhaleTimeInErrorProperty, value);
        }

        public double Inspiration
        {
            get => (double)this.GetValue(InspirationProperty);
            private set => this.SetValue(InspirationProperty, value);
        }

        public bool IsInspirationInError
        {
            get => (bool)this.GetValue(IsInspirationInErrorProperty);
            private set => this.SetValue(IsInspirationInErrorProperty, value);
        }

        public double Expiration
        {
            get => (double)this.GetValue(ExpirationProperty);
            private set => this.SetValue(ExpirationProperty, value);
        }

        public bool IsExpirationInError
        {
            get => (bool)this.GetValue(IsExpirationInErrorProperty);
            private set => this.SetValue(IsExpirationInErrorProperty, value);
        }

        public int BreathsPerMinute
        {
            get => (int)this.GetValue(BreathsPerMinuteProperty);
            private set => this.SetValue(BreathsPerMinuteProperty, value);
        }

        public bool IsBreathsPerMinuteInError
        {
            get => (bool)this.GetValue(IsBreathsPerMinuteInErrorProperty);
            private set => this.SetValue(IsBreathsPerMinuteInErrorProperty, value);
        }

        public TimeSpan MinimalStepDuration 
        {
            get => (TimeSpan)this.GetValue(MinimalStepDurationProperty);
            private set => this.SetValue(MinimalStepDurationProperty, value);
        }

        public TimeSpan StepDuration 
        {
            get => (TimeSpan)this.GetValue(StepDurationProperty);
            set => this.SetValue(StepDurationProperty, value);
        }

        private static void OnStepDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
                // The StepDuration change only affects the breath count display, so it goes
                // straight to CheckForMinimalDuration with the control itself.
                var deepBreathingStepControl = d as StepSettingsPartDeepBreathing;
                if (deepBreathingStepControl != null && deepBreathingStepControl.typedDataContext != null)
                {
                    deepBreathingStepControl.CheckForMinimalDuration(deepBreathingStepControl);
                }
        }
        /// <summary>
        /// Validates a new inhale time against the step's millisecond range and, if valid, derives
        /// new ratios and breath rate from the times.
        /// </summary>
        private static void OnInhaleTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                var inhaleTimeRange = deepBreathingStepControl.InhaleTimeRange;
                if (inhaleTimeRange != null)
                {
                    if (e.NewValue is double newValue)
                    {
                        // Seconds become milliseconds by truncating toward zero, e.g. 4.5 becomes
                        // 4500, before comparing with the inclusive range.
                        var inhaleTime = (int) (newValue * 1000);
                        if (inhaleTime >= inhaleTimeRange.Min && inhaleTime <= inhaleTimeRange.Max)
                        {
                            deepBreathingStepControl.IsInhaleTimeInError = false;
                            // Inside SetTimesToRatio this call returns at once because the lock is
                            // held, so a time set there only gets validated.
                            deepBreathingStepControl.SetRatioToTimes();
                        }
                        else
                        {
                            // An out-of-range time keeps the ratios unchanged, and
                            // ApplyTimesToDataContext writes nothing while this flag is set.
                            deepBreathingStepControl.IsInhaleTimeInError = true;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs only when the flag actually flips, so the text is rebuilt once per transition.
        /// </summary>
        private static void OnIsInhaleTimeInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                if (deepBreathingStepControl.IsInhaleTimeInError)
                {
                    // The range is shown in seconds, dividing the stored millisecond bounds by
                    // 1000.
                    deepBreathingStepControl.InhaleTimeErrorText.Text =
                        LanguageStore.Instance.GetFormattedString("ManeuverSettings.InhaleTimeError",
                            deepBreathingStepControl.typedDataContext.InhaleTime.Min / 1000.0, deepBreathingStepControl.typedDataContext.InhaleTime.Max / 1000.0);
                }
                else
                {
                    deepBreathingStepControl.InhaleTimeErrorText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same steps as the inhale callback, checked against the exhale range.
        /// </summary>
        private static void OnExhaleTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                var exhaleTimeRange = deepBreathingStepControl.ExhaleTimeRange;
                if (exhaleTimeRange != null)
                {
                    if (e.NewValue is double newValue)
                    {
                        var exhaleTime = (int) (newValue * 1000);
                        if (exhaleTime >= exhaleTimeRange.Min && exhaleTime <= exhaleTimeRange.Max)
                        {
                            deepBreathingStepControl.IsExhaleTimeInError = false;
                            deepBreathingStepControl.SetRatioToTimes();
                        }
                        else
                        {
                            deepBreathingStepControl.IsExhaleTimeInError = true;
                        }
                    }
                }
            }
        }
        
        private static void OnIsExhaleTimeInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                if (deepBreathingStepControl.IsExhaleTimeInError)
                {
                    deepBreathingStepControl.ExhaleTimeErrorText.Text =
                        LanguageStore.Instance.GetFormattedString("ManeuverSettings.ExhaleTimeError",
                            deepBreathingStepControl.typedDataContext.ExhaleTime.Min / 1000.0, deepBreathingStepControl.typedDataContext.ExhaleTime.Max / 1000.0);
                }
                else
                {
                    deepBreathingStepControl.ExhaleTimeErrorText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// A valid ratio drives the times: SetTimesToRatio keeps the current breath rate and splits
        /// each breath by the two ratios.
        /// </summary>
        private static void OnInspirationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                if (e.NewValue is double newValue)
                {
                    // Inclusive bounds, so a ratio of exactly 1 or 2 is valid.
                    if (newValue >= MinInspirationRatio && newValue <= MaxInspirationRatio)
                    {
                        deepBreathingStepControl.IsInspirationInError = false;
                        deepBreathingStepControl.SetTimesToRatio();
                    }
                    else
                    {
                        deepBreathingStepControl.IsInspirationInError = true;
                    }
                }
            }
        }
        
        private static void OnIsInspirationInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                if (deepBreathingStepControl.IsInspirationInError)
                {
                    deepBreathingStepControl.InspirationRatioErrorText.Text =
                        LanguageStore.Instance.GetFormattedString("ManeuverSettings.InspirationRatioError",
                            MinInspirationRatio, MaxInspirationRatio);
                }
                else
                {
                    deepBreathingStepControl.InspirationRatioErrorText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Mirrors the inspiration callback with the expiration ratio.
        /// </summary>
        private static void OnExpirationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                if (e.NewValue is double newValue)
                {
                    if (newValue >= MinExpirationRatio && newValue <= MaxExpirationRatio)
                    {
                        deepBreathingStepControl.IsExpirationInError = false;
                        deepBreathingStepControl.SetTimesToRatio();
                    }
                    else
                    {
                        deepBreathingStepControl.IsExpirationInError = true;
                    }
                }
            }
        }
        
        private static void OnIsExpirationInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                if (deepBreathingStepControl.IsExpirationInError)
                {
                    deepBreathingStepControl.ExpirationRatioErrorText.Text =
                        LanguageStore.Instance.GetFormattedString("ManeuverSettings.ExpirationRatioError",
                            MinExpirationRatio, MaxExpirationRatio);
                }
                else
                {
                    deepBreathingStepControl.ExpirationRatioErrorText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// A valid breath rate also recomputes the times from the current ratios.
        /// </summary>
        private static void OnBreathsPerMinutePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                if (e.NewValue is int newValue)
                {
                    if (newValue >= MinBreathFrequency && newValue <= MaxBreathFrequency)
                    {
                        deepBreathingStepControl.IsBreathsPerMinuteInError = false;
                        deepBreathingStepControl.SetTimesToRatio();
                    }
                    else
                    {
                        deepBreathingStepControl.IsBreathsPerMinuteInError = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows the allowed 3..12 range while the flag is set and clears the text otherwise.
        /// </summary>
        private static void OnIsBreathsPerMinuteInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                deepBreathingStepControl.BreathsPerMinuteErrorText.Text = deepBreathingStepControl.IsBreathsPerMinuteInError ? 
                        LanguageStore.Instance.GetFormattedString("ManeuverSettings.BreathsPerMinuteError",
                            MinBreathFrequency, MaxBreathFrequency) : 
                    string.Empty;
            }
        }

        /// <summary>
        /// Reads the stored Duration rather than e.NewValue; no code shown here sets this property
        /// apart from this callback.
        /// </summary>
        private static void OnMinimalStepDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDeepBreathing deepBreathingStepControl && deepBreathingStepControl.typedDataContext != null)
            {
                TimeSpan newDuration = deepBreathingStepControl.typedDataContext.Duration.Value;
                deepBreathingStepControl.MinimalStepDuration = newDuration;
            }
        }

        /// <summary>
        /// This function is called when binding on another Data context.
        /// </summary>
        private void StepSettingsPartDeepBreathing_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Try to convert new value to DeepBreathingStepDetails.
            typedDataContext = (e.NewValue as ManeuverStepSettings)?.StepDetails as DeepBreathingStepDetails;
            
            // Hide UC if the DataContext is for another StepType.
            Visibility = typedDataContext != null ? Visibility.Visible : Visibility.Hidden;

            // The Ratio's are dependent on the Inhale and Exhale Times.
            if (typedDataContext != null)
            {
                // Setting the times below raises their callbacks, which reach
                // ApplyTimesToDataContext; this flag keeps the rounded seconds from replacing the
                // stored milliseconds, e.g. 4250 ms shows as 4.2 s but stays 4250.
                isLoadingDataContext = true;
                try
                {
                    // One decimal with ties to even: 4250 ms is 4.25 s, which rounds to 4.2.
                    InhaleTime = Math.Round(typedDataContext.InhaleTime.Value / 1000.0, 1, MidpointRounding.ToEven);
                    ExhaleTime = Math.Round(typedDataContext.ExhaleTime.Value / 1000.0, 1, MidpointRounding.ToEven);
                    // Needed even though the setters above may already have called it: the inhale
                    // callback runs while ExhaleTime still holds the previous step's value, and a
                    // time equal to the old one raises no callback at all.
                    SetRatioToTimes();
                }
                finally
                {
                    // finally clears the flag even when loading throws, so later edits are written
                    // back again.
                    isLoadingDataContext = false;
                }
            }
        }
        
        /// <summary>
        /// Derives both ratios and the breath rate from the current times, then writes the times
        /// back if nothing is in error.
        /// </summary>
        private void SetRatioToTimes()
        {
            // Skipped entirely while SetTimesToRatio is running, so the times it just rounded do
            // not rewrite the ratios the user entered.
            if (isSetLockFree)
            {
                isSetLockFree = false;
                try
                {
                    // Example: inhale 4 and exhale 6 give Inspiration 1 and Expiration 1.5; equal
                    // times give 1 for both.
                    if (InhaleTime <= ExhaleTime)
                    {
                        Inspiration = MinInspirationRatio;
                    }
                    else
                    {
                        // Example: inhale 5 and exhale 2 give 2.5, which the ratio callback flags
                        // as an error, so the times are not stored.
                        Inspiration = InhaleTime / ExhaleTime;
                    }
                    
                    if (ExhaleTime <= InhaleTime)
                    {
                        Expiration = MinExpirationRatio;
                    }
                    else
                    {
                        Expiration = ExhaleTime / InhaleTime;
                    }

                    // Truncated to whole breaths: 4 + 6 s gives 6, while 5 + 2 s gives 60 / 7 =
                    // 8.57, stored as 8.
                    BreathsPerMinute = (int)(60 / (InhaleTime + ExhaleTime));

                    // Each ratio and rate set above has already run its callback, so their error
                    // flags are current before this check.
                    ApplyTimesToDataContext();
                }
                catch (Exception error)
                {
                    // Exceptions are caught here, so the lock flag below is still reset after a
                    // failure.
                    Logger.Error(error, "StepSettingsPartDeepBreathing.SetRatioToTimes: error caught: {}", error.Message);
                }
                isSetLockFree = true;
            }
        }
        
        /// <summary>
        /// Splits one breath at the current rate into inhale and exhale by the two ratios.
        /// </summary>
        private void SetTimesToRatio()
        {
            if (isSetLockFree)
            {
                isSetLockFree = false;
                try
                {
                    // Length of one breath divided by the sum of the ratios; e.g. 6 per minute
                    // with ratios 1 and 1.5 gives 10 / 2.5 = 4.
                    double breathSetDuration = 60.0 / BreathsPerMinute / (Inspiration + Expiration);
                    // With the example above: inhale 4.0 and exhale 6.0 s. At 7 per minute the
                    // parts are 3.43 and 5.14, rounded to 3.4 and 5.1, so the times do not
                    // reproduce the rate exactly and the ratios and rate are left as entered.
                    InhaleTime = Math.Round(breathSetDuration * Inspiration, 1, MidpointRounding.ToEven);
                    ExhaleTime = Math.Round(breathSetDuration * Expiration, 1, MidpointRounding.ToEven);

                    // Setting the times above validated them through their callbacks, so an
                    // out-of-range result blocks the write here.
                    ApplyTimesToDataContext();
                }
                catch (Exception error)
                {
                    Logger.Error(error, "StepSettingsPartDeepBreathing.SetTimesToRatio: error caught: {}", error.Message);
                }
                isSetLockFree = true;
            }
        }

        /// <summary>
        /// Writes the seconds back as milliseconds only when all five values are valid, then
        /// refreshes the duration display.
        /// </summary>
        private void ApplyTimesToDataContext()
        {
            if (IsInhaleTimeInError == false && 
                IsExhaleTimeInError == false && 
                IsBreathsPerMinuteInError == false &&
                IsInspirationInError == false &&
                IsExpirationInError == false)
            {
                if (typedDataContext != null)
                {
                    // During a load the values are not written but the duration display below is
                    // still refreshed.
                    if (!isLoadingDataContext)
                    {
                        // Truncating conversion, e.g. 4.0 s becomes 4000.
                        typedDataContext.InhaleTime.Value = (int)(InhaleTime * 1000);
                        typedDataContext.ExhaleTime.Value = (int)(ExhaleTime * 1000);
                    }
                    
                    // Reads the stored milliseconds, so during a load it shows the step's exact
                    // times rather than the rounded ones.
                    CheckForMinimalDuration(this);
                }
            }
        }

        /// <summary>
        /// Every shown caller passes the control itself as myThis; the method reads the breath
        /// length from the stored milliseconds in the step details.
        /// </summary>
        private void CheckForMinimalDuration(StepSettingsPartDeepBreathing myThis)
        {
            if (typedDataContext == null)
            {
                Logger.Error("StepSettingsPartDeepBreathing.CheckForMinimalDuration: typedDataContext was null");
                return;
            }
            
            // Six full breaths: 4000 + 6000 ms gives 60000 ms, shown as 01:00.
            TimeSpan minimalStepDuration =
                TimeSpan.FromMilliseconds((typedDataContext.InhaleTime.Value + typedDataContext.ExhaleTime.Value) * 6);
            // Whole breaths that fit in the step, truncated: 55 s at 10000 ms per breath gives 5.
            int currentBreaths =
                 (int)(myThis.StepDuration.TotalMilliseconds/ (typedDataContext.InhaleTime.Value + typedDataContext.ExhaleTime.Value));

            // Rounds up to the next whole second: 3300 + 5100 ms times 6 is 50400 ms, the 400
            // leftover adds 600, giving 51000 ms, shown as 00:51.
            if (minimalStepDuration.Milliseconds > 0)
            {
                minimalStepDuration = minimalStepDuration.Add(TimeSpan.FromMilliseconds(1000 - minimalStepDuration.Milliseconds));
            }
            
            // mm\:ss prints only the minute and second components.
            myThis.MinimalStepDurationText.Text = minimalStepDuration.ToString(@"mm\:ss");
            myThis.CurrentBreathsText.Text =
                                        LanguageStore.Instance.GetFormattedString("ManeuverSettings.BreathsInCurrentDuration", 
                                        currentBreaths.ToString());
            
            // The threshold of six matches the factor used for the minimal duration, so the orange
            // warning appears when the step holds fewer breaths than that minimum.
            if (currentBreaths >= 6)
            {
                myThis.CurrentBreathsErrorText.Text = string.Empty;
                myThis.MinimalStepDurationText.Foreground = Brushes.White;
            }
            else
            {
                myThis.CurrentBreathsErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.CurrentBreathsError");
                myThis.MinimalStepDurationText.Foreground = Brushes.Orange;
            }
        }
    }
}
