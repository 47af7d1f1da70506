/*
 * Logging contract: errors from an exception or a message, and warnings.
 */
using System;

namespace WelmeZa.ClientCore
{
    public interface ILogger
    {
        void LogError(Exception ex);
        void LogError(string message);
        void LogWarning(string message);
    }
}
