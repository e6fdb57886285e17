// Stands in for outside code: the maker's framework library (BellaLin.Framework.Net5).
namespace BellaLin.Framework.Net5.Interfaces;

public interface ILoggingService
{
    void Debug(string message);
    void Info(string message);
    void Warn(string message);
    void Error(string message);
    void Error(Exception exception);
    void Error(Exception exception, string message);
}
