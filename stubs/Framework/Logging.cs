// Stands in for outside code: the maker's framework library (BellaLin.Framework.Net5).
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using BellaLin.Framework.Net5.Interfaces;

namespace BellaLin.Framework.Net5.Logging;

public enum LogLevel
{
    Debug,
    Info,
    Warn,
    Error
}

/// <summary>Hands out one named logger per name; the loggers write to <see cref="Trace"/>.</summary>
public static class LoggingProvider
{
    private static readonly ConcurrentDictionary<string, ILoggingService> Loggers = new();

    public static ILoggingService GetLogger(string name) =>
        Loggers.GetOrAdd(name ?? string.Empty, key => new TraceLogger(key));

    private sealed class TraceLogger(string name) : ILoggingService
    {
        public void Debug(string message) => Write(LogLevel.Debug, message);
        public void Info(string message) => Write(LogLevel.Info, message);
        public void Warn(string message) => Write(LogLevel.Warn, message);
        public void Error(string message) => Write(LogLevel.Error, message);
        public void Error(Exception exception) => Write(LogLevel.Error, exception?.ToString());
        public void Error(Exception exception, string message) => Write(LogLevel.Error, message + Environment.NewLine + exception);

        private void Write(LogLevel level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {name}: {message}";
            switch (level)
            {
                case LogLevel.Error: Trace.TraceError(line); break;
                case LogLevel.Warn: Trace.TraceWarning(line); break;
                case LogLevel.Info: Trace.TraceInformation(line); break;
                default: Trace.WriteLine(line); break;
            }
        }
    }
}

/// <summary>Forwards every call to each of its (non-null) loggers.</summary>
public class CompositeLogger(params ILoggingService[] loggers) : ILoggingService
{
    private readonly ILoggingService[] _loggers = (loggers ?? []).Where(logger => logger != null).ToArray();

    public void Debug(string message) => Array.ForEach(_loggers, logger => logger.Debug(message));
    public void Info(string message) => Array.ForEach(_loggers, logger => logger.Info(message));
    public void Warn(string message) => Array.ForEach(_loggers, logger => logger.Warn(message));
    public void Error(string message) => Array.ForEach(_loggers, logger => logger.Error(message));
    public void Error(Exception exception) => Array.ForEach(_loggers, logger => logger.Error(exception));
    public void Error(Exception exception, string message) => Array.ForEach(_loggers, logger => logger.Error(exception, message));
}

/// <summary>
/// Logs the time between <see cref="Start"/> and <see cref="Stop"/> at a fixed level. Starts are kept per
/// async flow on a stack, so one instance serves concurrent and nested calls; it never throws.
/// </summary>
public class PerformanceLogger(ILoggingService logger, LogLevel level)
{
    private readonly AsyncLocal<ImmutableStack<long>> _starts = new();

    public void Start() => _starts.Value = (_starts.Value ?? ImmutableStack<long>.Empty).Push(Stopwatch.GetTimestamp());

    public void Stop(string methodName, string additionalInfo = null, string dataProvider = null)
    {
        try
        {
            var starts = _starts.Value ?? ImmutableStack<long>.Empty;
            var elapsed = starts.IsEmpty ? "(no matching Start)" : $"{Stopwatch.GetElapsedTime(starts.Peek()).TotalMilliseconds:F1} ms";
            _starts.Value = starts.IsEmpty ? starts : starts.Pop();
            var message = $"{(dataProvider == null ? "" : dataProvider + ".")}{methodName}: {elapsed}" +
                          (string.IsNullOrEmpty(additionalInfo) ? "" : $" ({additionalInfo})");
            switch (level)
            {
                case LogLevel.Error: logger?.Error(message); break;
                case LogLevel.Warn: logger?.Warn(message); break;
                case LogLevel.Info: logger?.Info(message); break;
                default: logger?.Debug(message); break;
            }
        }
        catch (Exception exception)
        {
            // Runs in finally blocks: a failing logger must not hide the caller's own outcome.
            Trace.TraceWarning($"{nameof(PerformanceLogger)} could not log {methodName}: {exception.Message}");
        }
    }
}
