// Stand-in for the engine's VRage.Logging: MyLog writes each line to its file (or the console) and raises LineWritten; NamedLogger prefixes lines with a name.
using System;
using System.IO;
using System.Text;

namespace VRage.Logging
{
    public enum MyLogSeverity
    {
        Info,
        Warning,
        Error,
        Critical,
    }

    public class MyLog
    {
        public static MyLog Default { get; set; } = new MyLog();

        private readonly bool m_alwaysFlush;
        private readonly object m_lock = new object();
        private TextWriter m_writer;
        private int m_indent;

        public event Action<MyLogSeverity, string> LineWritten;

        public MyLog(bool alwaysFlush = false) => m_alwaysFlush = alwaysFlush;

        public string LogFilePath { get; private set; }

        public void Init(string path, StringBuilder appVersion)
        {
            lock (m_lock)
            {
                m_writer?.Dispose();
                var directory = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(directory);
                m_writer = new StreamWriter(path, false, Encoding.UTF8);
                LogFilePath = path;
            }
            WriteLine("Log started, version " + appVersion);
        }

        public void Close()
        {
            lock (m_lock)
            {
                m_writer?.Dispose();
                m_writer = null;
            }
        }

        public void IncreaseIndent() => m_indent++;

        public void DecreaseIndent() => m_indent = Math.Max(0, m_indent - 1);

        public void Log(MyLogSeverity severity, string message)
        {
            var line = severity == MyLogSeverity.Info ? message : severity.ToString().ToUpperInvariant() + ": " + message;
            line = new string(' ', m_indent * 3) + line;
            lock (m_lock)
            {
                var writer = m_writer ?? Console.Out;
                writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + line);
                if (m_alwaysFlush || m_writer == null || severity >= MyLogSeverity.Error)
                    writer.Flush();
            }
            LineWritten?.Invoke(severity, message);
        }

        public void WriteLine(string message) => Log(MyLogSeverity.Info, message);

        public void WriteLine(Exception e) => Log(MyLogSeverity.Error, e?.ToString());

        public void Info(string format, params object[] args) => Log(MyLogSeverity.Info, Format(format, args));

        public void Warning(string format, params object[] args) => Log(MyLogSeverity.Warning, Format(format, args));

        public void Error(string format, params object[] args) => Log(MyLogSeverity.Error, Format(format, args));

        public void Critical(string format, params object[] args) => Log(MyLogSeverity.Critical, Format(format, args));

        internal static string Format(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);
    }

    public struct NamedLogger
    {
        public readonly string Name;
        private readonly MyLog m_log;

        public NamedLogger(string name, MyLog log = null)
        {
            Name = name;
            m_log = log;
        }

        private MyLog Target => m_log ?? MyLog.Default;

        private void Log(MyLogSeverity severity, string message) => Target.Log(severity, string.IsNullOrEmpty(Name) ? message : "[" + Name + "] " + message);

        public void WriteLine(string message) => Log(MyLogSeverity.Info, message);

        public void Info(string format, params object[] args) => Log(MyLogSeverity.Info, MyLog.Format(format, args));

        public void Warning(string format, params object[] args) => Log(MyLogSeverity.Warning, MyLog.Format(format, args));

        public void Warning(FormattableString message) => Log(MyLogSeverity.Warning, message?.ToString());

        public void Error(string format, params object[] args) => Log(MyLogSeverity.Error, MyLog.Format(format, args));

        public void Error(FormattableString message) => Log(MyLogSeverity.Error, message?.ToString());

        public void Critical(string format, params object[] args) => Log(MyLogSeverity.Critical, MyLog.Format(format, args));
    }
}
