/*
 * Declares the logging vocabulary and its contract: severity and category enums, each with many
 * alias names that share the values of a few base members, and an ILogger interface for writing
 * log lines, choosing where logs go, and bundling log files with case details.
 */
using System;
using System.Collections.Generic;

namespace Base
{
    /// <summary>
    /// Ordinals follow declaration order, so PERF compares above ERROR.
    /// </summary>
    public enum LogSeverity { VERBOSE, INFO, WARN, ERROR, PERF,
        /// <summary>
        /// Every alias equals one of the five base values, so fatal and LOG_ERROR log exactly as
        /// ERROR. Parsing an alias gives that value, but formatting such a value may print any of
        /// its names.
        /// </summary>
        Verbose = VERBOSE, Info = INFO, info = INFO, Warn = WARN, Warning = WARN, warning = WARN,
        Error = ERROR, error = ERROR, LOG_ERROR = ERROR, fatal = ERROR };
    /// <summary>
    /// Many aliases, Error among them, collapse onto General, so a switch cannot give them separate
    /// cases, because two labels with the same constant do not compile. LogCategory.Error is
    /// General, not a severity.
    /// </summary>
    public enum LogCategory { General, Network, Audio, Video, Permission, Content, Presence, Chat, Sharing, OTAUpdate,
        NETWORK = Network, CatNetwork = Network, Connect = Network, VideoStream = Video, UPDATE = OTAUpdate,
        APP = General, APPLICATION = General, Application = General, MAIN = General, SYSTEM = General, ROOM = General,
        Default = General, NONE = General, other = General, unknown = General, context = General, osplat = General,
        Diagnostic = General, Error = General, RuntimeError = General, Telemetry = General, CatCab = General,
        User = General, FILE = General, file_mgmt = General };

    public interface ILogger
    {
        void Log(LogSeverity severity, LogCategory category, string format, params object[] args);
        void DLog(string format, params object[] args);
        /// <summary>
        /// When these are omitted, the compiler fills in file, member and line from the call site.
        /// </summary>
        void Log(string text, [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0);
        void e(LogCategory cat, Exception ex);

        bool VerboseMode { get; set; }
        void SetLogNameFormat(String logNameFormat);
        void SetLogDir(String logdir);
        String getLogFileDir();
        void closeLog();

        String createCaseInfoFile(string name, string email, string phone, string caseId, string comments);
        byte[] zipLogFiles(string name, string email, string phone, string caseId, string comments, out List<string> fileNames);
    }
}
