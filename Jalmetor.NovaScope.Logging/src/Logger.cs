using System.Globalization;
using System.Text.RegularExpressions;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Jalmetor.NovaScope.Logging
{
    /// <summary>
    /// The program log. Callable from every thread and before any folder is known; it writes
    /// NOVAScope.log in <see cref="LogDirectory"/> through NLog.
    /// Holes in the text are filled by position, whether written {0} or {name}; an exception among
    /// the arguments that the text does not mention is written after the text.
    /// </summary>
    public static class Logger
    {
        public const string LogFileName = "NOVAScope.log";

        private static readonly Regex Hole = new Regex(@"\{\{|\}\}|\{([^{}:,]*)([^{}]*)\}", RegexOptions.Compiled);
        private static readonly LogFactory Factory = new LogFactory();
        private static readonly NLog.Logger Log = Factory.GetLogger("NOVAScope");
        private static string? logDirectory;

        static Logger()
        {
            LogDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NOVAScope", "Logs");
        }

        /// <summary>
        /// The folder the log file is written to; setting it moves the log there.
        /// </summary>
        public static string? LogDirectory
        {
            get => logDirectory;
            set
            {
                logDirectory = value;
                var config = new LoggingConfiguration(Factory);
                var file = new FileTarget("file")
                {
                    FileName = Path.Combine(value ?? ".", LogFileName),
                    Layout = "${longdate} ${level:uppercase=true} [${threadid}] ${message}${onexception:${newline}${exception:format=tostring}}",
                    KeepFileOpen = false,
                };
                config.AddRule(LogLevel.Trace, LogLevel.Fatal, file);
                Factory.Configuration = config;
                IsAvailable = true;
            }
        }

        /// <summary>
        /// True once the log has somewhere to write.
        /// </summary>
        public static bool IsAvailable { get; private set; }

        /// <summary>
        /// False stops all writing, for example just before a shutdown.
        /// </summary>
        public static bool IsEnabled { get; set; } = true;

        public static void Flush() => Factory.Flush();

        public static void Error(string message, params object?[] args) => Write(LogLevel.Error, null, null, message, args);

        public static void Error(IFormatProvider provider, string message, params object?[] args) => Write(LogLevel.Error, null, provider, message, args);

        public static void Error(Exception exception, string message, params object?[] args) => Write(LogLevel.Error, exception, null, message, args);

        public static void Info(string message, params object?[] args) => Write(LogLevel.Info, null, null, message, args);

        public static void Info(IFormatProvider provider, string message, params object?[] args) => Write(LogLevel.Info, null, provider, message, args);

        public static void Warn(string message) => Write(LogLevel.Warn, null, null, message, null);

        public static void Verbose(string message, params object?[] args) => Write(LogLevel.Trace, null, null, message, args);

        private static void Write(LogLevel level, Exception? exception, IFormatProvider? provider, string message, object?[]? args)
        {
            if (!IsEnabled)
            {
                return;
            }
            var text = message;
            if (args != null && args.Length > 0)
            {
                var used = new HashSet<int>();
                var next = 0;
                var positional = Hole.Replace(message, m =>
                {
                    if (m.Value == "{{" || m.Value == "}}")
                    {
                        return m.Value;
                    }
                    var index = int.TryParse(m.Groups[1].Value, out var n) ? n : next++;
                    used.Add(index);
                    return "{" + index.ToString(CultureInfo.InvariantCulture) + m.Groups[2].Value + "}";
                });
                try
                {
                    text = string.Format(provider, positional, args);
                }
                catch (FormatException)
                {
                    text = message + " [" + string.Join(", ", args) + "]";
                }
                for (var i = 0; exception == null && i < args.Length; i++)
                {
                    if (args[i] is Exception unmentioned && !used.Contains(i))
                    {
                        exception = unmentioned;
                    }
                }
            }
            Log.Log(new LogEventInfo(level, Log.Name, text) { Exception = exception });
        }
    }
}
