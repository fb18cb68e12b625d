/*
 * Provides one process-wide DebugData through Instance. It owns the frame-rate, code-enable,
 * hardware-info and state objects, and it relays action names to ActionButtonClicked subscribers.
 * The private constructor and the static readonly field make Instance the only way to reach it.
 */
namespace Jalmetor.NovaScope.Debug
{
    public class DebugData
    {
        public delegate void ActionButtonHandler(string buttonContent);
        public event ActionButtonHandler ActionButtonClicked = _ => { };

        private DebugData() { }

        public DebugFrameRate FrameRate { get; } = new DebugFrameRate();

        public DebugCodeEnable CodeEnable { get; } = new DebugCodeEnable();

        public DebugHwInfo HwInfo { get; } = new DebugHwInfo();

        public DebugState DebugState { get; } = new DebugState();

        public string WiFiStatus { get; set; } = string.Empty;

        public static DebugData Instance
        {
            get
            {
                return DebugData.TheInstance;
            }
        }

        internal void RaiseActionButtonClicked(string buttonContent)
        {
            ActionButtonClicked(buttonContent);
        }

        private static readonly DebugData TheInstance = new DebugData();
    }
}
