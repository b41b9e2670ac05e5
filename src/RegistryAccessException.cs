/*
 * Declares the exception thrown when the setup can't enumerate registry keys or values. It passes
 * its message and underlying cause straight to Exception and adds no members of its own.
 */
using System;
using Microsoft.Win32;
using L2AutoTradeBootstrap.Properties;

namespace L2AutoTradeBootstrap
{
    /// <summary>
    /// Exception thrown when this application fails to enumerate registry keys or values - or if no necessary registry values exist to make installation.
    /// </summary>
    class RegistryAccessException : Exception
    {
        #region Initialization

        public RegistryAccessException(string message, Exception innerException) : base(message, innerException)
        {
        }

        #endregion
    }
}
