using System;
using System.Collections.Generic;

namespace TalteDex.Core
{
	/// <summary>
	/// Contains information stored by the converter.
	/// </summary>
	public class ConversionLog
	{
		/// <summary>
		/// Results returns this same list, so entries added through it skip AddResult and leave
		/// HasErrors and HasWarnings unchanged.
		/// </summary>
		private List<ConversionLogEntry> m_results;
		private bool m_hasWarnings;
		/// <summary>
		/// Both flags only ever go from false to true; nothing here clears them once an entry of
		/// that level is logged.
		/// </summary>
		private bool m_hasErrors;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ConversionLog()
		{
			m_results = new List<ConversionLogEntry>();
			m_hasErrors = false;
			m_hasWarnings = false;
		}

		/// <summary>
		/// Gets the results of the entry.
		/// </summary>
		/// <value>A list containing log results.</value>
		public List<ConversionLogEntry> Results
		{
			get
			{
				return m_results;
			}
		}

		/// <summary>
		/// Gets a list of error messages.
		/// </summary>
		/// <value>A list containing error messages.</value>
		public List<ConversionLogEntry> Errors
		{
			get
			{
				// Each call builds a new list, so changes to it do not reach the log.
				List<ConversionLogEntry> results = new List<ConversionLogEntry>();

				foreach (ConversionLogEntry entry in m_results)
				{
					if ( entry.IsError )
					{
						results.Add(entry);
					}
				}

				return results;
			}
		}

		/// <summary>
		/// Gets a list of warning messages.
		/// </summary>
		/// <value>A list containing warning messages.</value>
		public List<ConversionLogEntry> Warnings
		{
			get
			{
				List<ConversionLogEntry> results = new List<ConversionLogEntry>();

				foreach (ConversionLogEntry entry in m_results)
				{
					if ( entry.IsWarning )
					{
						results.Add(entry);
					}
				}

				return results;
			}
		}

		/// <summary>
		/// Gets a list of informative messages.
		/// </summary>
		/// <value>A list containing informative messages.</value>
		public List<ConversionLogEntry> Messages
		{
			get
			{
				List<ConversionLogEntry> results = new List<ConversionLogEntry>();

				foreach (ConversionLogEntry entry in m_results)
				{
					// Any entry that is neither error nor warning lands here, which with the
					// current levels means Info entries only.
					if (! entry.IsError && ! entry.IsWarning)
					{
						results.Add(entry);
					}
				}

				return results;
			}
		}

		/// <summary>
		/// Stores whether an error has been logged.
		/// </summary>
		/// <value>True if an error has been logged, false if not.</value>
		public bool HasErrors
		{
			get
			{
				return m_hasErrors;
			}
		}

		/// <summary>
		/// Stores whether a warning has been logged.
		/// </summary>
		/// <value>True if a warning has been logged, false if not.</value>
		public bool HasWarnings
		{
			get
			{
				return m_hasWarnings;
			}
		}

		/// <summary>
		/// Logs an informative message.
		/// </summary>
		/// <param name="log">The log the message should be added to.</param>
		/// <param name="message">The message to be logged</param>
		public static void LogInfo(ConversionLog log, string message)
		{
			// A null log makes the call do nothing; info entries never touch the flags.
			if (log != null)
			{
				log.m_results.Add(new ConversionLogEntry(LogLevel.Info, message));
			}
		}

		/// <summary>
		/// Logs a warning message.
		/// </summary>
		/// <param name="log">The log the message should be added to.</param>
		public static void LogWarning(ConversionLog log, string message)
		{
			if (log != null)
			{
				log.m_results.Add(new ConversionLogEntry(LogLevel.Warning, message));
				log.m_hasWarnings = true;
			}
		}

		/// <summary>
		/// Logs an error message.
		/// </summary>
		/// <param name="log">The log the message should be added to.</param>
		/// <param name="message">The message to be logged.</param>
		/// <param name="throwInvalidPackageException">Specify whether an invalid package exception should be thrown.</param>
		public static void LogError(ConversionLog log, bool throwInvalidPackageException, string message)
		{
			// The entry is stored before any throw, so a caller catching the exception still finds
			// it in the log.
			if (log != null)
			{
				log.m_results.Add(new ConversionLogEntry(LogLevel.Error, message));
				log.m_hasErrors = true;
			}

			// This throw happens even when log is null.
			if (throwInvalidPackageException)
			{
				throw new InvalidPackageException(message);
			}
		}

		/// <summary>
		/// Works like the overload above, but the entry also keeps ex's message and stack trace.
		/// The thrown exception carries only the message. A null ex fails while the entry is built,
		/// so nothing is logged and no InvalidPackageException is thrown.
		/// </summary>
		public static void LogError(ConversionLog log, bool throwInvalidPackageException, string message, Exception ex)
		{
			if (log != null)
			{
				log.m_results.Add(new ConversionLogEntry(LogLevel.Error, message, ex));
				log.m_hasErrors = true;
			}

			if (throwInvalidPackageException)
			{
				throw new InvalidPackageException(message);
			}
		}

		/// <summary>
		/// Adds a result to the log.
		/// </summary>
		/// <param name="result">The result one wants to add.</param>
		public void AddResult(ConversionLogEntry result)
		{
			m_results.Add(result);
			// The flags follow the entry's level, so entries added here count the same as those
			// added by the static helpers.
			if (result.IsError) { m_hasErrors = true; }
			if (result.IsWarning) { m_hasWarnings = true; }
		}
	}

	/// <summary>
	/// Exception to throw when content cannot be converted.
	/// </summary>
	[Serializable()]
	public class InvalidPackageException : Exception
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public InvalidPackageException() : base() { }

		/// <summary>
		/// Default string message constructor.
		/// </summary>
		public InvalidPackageException(string message) : base (message) { }

		/// <summary>
		/// Constructor there as well.
		/// </summary>
		public InvalidPackageException(string message, Exception innerException) :base (message, innerException) { }
	}
}
