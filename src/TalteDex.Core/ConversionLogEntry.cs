using System;

namespace TalteDex.Core
{
	/// <summary>
	/// Contains information comming from the conversion process.
	/// </summary>
	public class ConversionLogEntry
	{
		LogLevel m_logLevel;
		string m_message;
		/// <summary>
		/// Entries made without an exception report empty strings here, not null.
		/// </summary>
		string m_exMessage = String.Empty;
		string m_exStackTrace = String.Empty;

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="logLevel">The log level of this instance.</param>
		/// <param name="message">A descriptional message.</param>
		public ConversionLogEntry(LogLevel logLevel, string message)
		{
			m_logLevel = logLevel;
			m_message = message;
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="logLevel">The log level of this instance.</param>
		/// <param name="message">A descriptional message.</param>
		/// <param name="ex">The system exception occured when processing.</param>
		public ConversionLogEntry(LogLevel logLevel, string message, Exception ex)
		{
			m_logLevel = logLevel;
			m_message = message;
			// ex must not be null. StackTrace is null for an exception that was never thrown, so
			// ExStackTrace can still be null.
			m_exMessage = ex.Message;
			m_exStackTrace = ex.StackTrace;
		}

		/// <summary>
		/// Gets whether this log entry is a warning.
		/// </summary>
		/// <value>True if is a warning, otherwise false.</value>
		public bool IsWarning
		{
			get
			{
				// The level is fixed at construction, and an Info entry is neither a warning nor
				// an error.
				return m_logLevel == LogLevel.Warning;
			}
		}

		/// <summary>
		/// Gets whether this log entry is an error.
		/// </summary>
		/// <value>True if is an error, otherwise false.</value>
		public bool IsError
		{
			get
			{
				return m_logLevel == LogLevel.Error;
			}
		}

		/// <summary>
		/// Gets the message of this log instance.
		/// </summary>
		/// <value>A string containing the message.</value>
		public string Message
		{
			get
			{
				return m_message;
			}
		}

		/// <summary>
		/// Gets the exception messages.
		/// </summary>
		/// <value>A string containing the exception.</value>
		public string ExMessage
		{
			get
			{
				return m_exMessage;
			}
		}

		/// <summary>
		/// Gets the exception stack trace.
		/// </summary>
		/// <value>A string containing the stack trace of the exception.</value>
		public string ExStackTrace
		{
			get
			{
				return m_exStackTrace;
			}
		}
	}
}
