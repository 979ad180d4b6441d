/*
 * Orders log levels from least to most severe: Information, Warning, then Error.
 */
namespace EVADE.Services
{
    public enum Severity
    {
        Information,
        Warning,
        Error
    }
}
