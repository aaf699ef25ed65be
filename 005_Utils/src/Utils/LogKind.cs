/*
 * Log severities; the last four names alias the first three values.
 */
namespace Utils {
    public enum LogKind {
        Informational,
        Warning,
        Error,
        None,
        TRACE = Informational, NOTICE = Informational, LOG_WARNING = Warning, ERROR = Error
    }

}
