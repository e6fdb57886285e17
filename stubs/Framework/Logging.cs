// Stands in for outside code: the maker's framework library (BellaLin.Framework.Net5).
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using BellaLin.Framework.Net5.Interfaces;

namespace BellaLin.Framework.Net5.Logging;

public enum LogLevel
{
    Debug
}

/// <summary>Hands out one named logger per name; the loggers write to <see cref="Trace"/>.</summary>
public static class LoggingProvider
{
    private static readonly ConcurrentDictionary<string, ILoggingService> Loggers = new();

    public static ILoggingService GetLogger(string name) =>
        Loggers.GetOrAdd(name ?? string.Empty, key => new TraceLogger(key));

    private sealed class TraceLogger(string name) : ILoggingService
    {
        public void Debug(string message) => Trace.WriteLine(Line("Debug", message));
        public void Info(string message) => Trace.TraceInformation(Line("Info", message));
        public void Warn(string message) => Trace.TraceWarning(Line("Warn", message));
        public void Error(string message) => Trace.TraceError(Line("Error", message));
        public void Error(Exception exception) => Error(exception?.ToString());
        public void Error(Exception exception, string message) => Error(message + Environment.NewLine + exception);

        private string Line(string level, string message) => $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {name}: {message}";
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
/// Logs the time between <see cref="Start"/> and <see cref="Stop"/> at Debug, the one <see cref="LogLevel"/>. Starts are kept per
/// async flow on a stack, so one instance serves concurrent and nested calls; it never throws.
/// </summary>
public class PerformanceLogger(ILoggingService logger, LogLevel _)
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
            logger?.Debug(message);
        }
        catch (Exception exception)
        {
            // Runs in finally blocks: a failing logger must not hide the caller's own outcome.
            Trace.TraceWarning($"{nameof(PerformanceLogger)} could not log {methodName}: {exception.Message}");
        }
    }
}
