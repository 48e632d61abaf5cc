using System;

namespace TalteDex.Core
{
	/// <summary>
	/// Enumeraton of loglevels.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>Error.</summary>
		Error,
		/// <summary>Warning.</summary>
		Warning,
		/// <summary>Info.</summary>
		Info
	}

	/// <summary>
	/// Interface all converter components should implement.
	/// </summary>
	public interface IConverter
	{
		/// <summary>
		/// Gets the inputformat the converter supports.
		/// </summary>
		/// <value>A string repesenting the inputformat supported by the converter.</value>
		string InputFormat
		{
			// InputFormat and OutputFormat are read-only, so the implementation fixes the format
			// pair a converter handles.
			get;
		}

		/// <summary>
		/// Gets the outputformat the converter produces.
		/// </summary>
		/// <value>A string representing the outputformat supported by the converter.</value>
		string OutputFormat
		{
			get;
		}

		/// <summary>
		/// Gets or sets the source filename.
		/// </summary>
		/// <value>The source filename.</value>
		string SourceFilename
		{
			// Convert takes no arguments, so the source, work directory and target reach it only
			// through these properties.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the work directory.
		/// </summary>
		/// <value>The work directory.</value>
		string WorkDirectory
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the target filename.
		/// </summary>
		/// <value>The target filename.</value>
		string TargetFilename
		{
			get;
			set;
		}

		/// <summary>
		/// Decides whether a provided input is compatible or not.
		/// </summary>
		/// <returns>True if compatible, otherwise false.</returns>
		bool IsValidConverter();
		
		/// <summary>
		/// Convert the source to target.
		/// </summary>
		/// <returns>A log instance containing meaningful information about the conversion process.</returns>
		ConversionLog Convert();
	}
}
