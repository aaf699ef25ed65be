namespace Utils {
    public enum LogKind {
        Informational,
        Warning,
        Error,
        None
    }

}
