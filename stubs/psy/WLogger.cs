// Stand-in for the maker's psy logging library (WLogger, Severity): a plain file logger.
using System;
using System.IO;

namespace psy
{
    public enum Severity
    {
        DebugLogging = 0,
        Debug = 1,
        RecordData = 2,
        Info = 3,
        INFO = Info,
        Information = Info,
        Warning = 4,
        LOG_WARNING = Warning,
        Error = 5,
        ERROR_LEVEL = Error,
        LOG_ERROR = Error,
        Failed = Error,
        MAJOR = 6,
        Critical = 7,
        CRITICAL = Critical,
        Fatal = 8
    }

    public class WLogger
    {
        private static readonly object s_lock = new object();
        private static string s_logFile = LogFileFor("psy");
        private static Severity s_fileSeverity = Severity.Info;
        private static Severity? s_stdoutSeverity;

        private readonly string m_name;

        public WLogger(string name)
        {
            m_name = name;
        }

        public static void InitLogging(string appName)
        {
            lock (s_lock)
            {
                s_logFile = LogFileFor(appName);
            }
        }

        public static void SetSeverityAll(Severity severity)
        {
            s_fileSeverity = severity;
        }

        public static void LogToStdout(Severity severity)
        {
            s_stdoutSeverity = severity;
        }

        public void Log(Severity severity, string message, params object[] args)
        {
            if (args != null && args.Length > 0)
            {
                message = string.Format(message, args);
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, severity, m_name, message);
            if (s_stdoutSeverity.HasValue && severity >= s_stdoutSeverity.Value)
            {
                Console.WriteLine(line);
            }
            if (severity < s_fileSeverity)
            {
                return;
            }
            lock (s_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(s_logFile));
                    File.AppendAllText(s_logFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private static string LogFileFor(string appName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel", "Logs", appName + ".log");
        }
    }
}
