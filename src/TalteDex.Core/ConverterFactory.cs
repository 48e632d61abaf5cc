using System;
using System.Collections.Generic;
using System.Xml.Xsl;
using System.Reflection;

namespace TalteDex.Core
{
	/// <summary>
	/// A class that create concrete converter objects.
	/// </summary>
	public class ConverterFactory
	{
		/// <summary>
		/// Full strong names. Each assembly must load through Assembly.Load under exactly this
		/// identity, or reading Converters throws.
		/// </summary>
		string[] converterAssemblyNames = new string[] { "TalteDex.Scorm12ToScorm2004, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2194ca1f8615c95d", "TalteDex.Scorm2004ToScorm12, Version=1.0.0.0, Culture=neutral, PublicKeyToken=95a0ad5f4e0e6fdc"};
		
		/// <summary>
		/// Gets a list of all loaded converters.
		/// </summary>
		/// <value>A list containing all loaded converters.</value>
		public List<IConverter> Converters
		{
			// Each read loads the assemblies again and builds new converter instances. Settings
			// made on one returned list never carry into the next read.
			get
			{
				List<IConverter> converters = new List<IConverter>();
				foreach (string converterAssemblyName in converterAssemblyNames)
				{
					converters.AddRange(loadAll(converterAssemblyName));
				}
				return converters;
			}
		}

		private List<IConverter> loadAll(string assemblyName)
		{
			List<IConverter> converters = new List<IConverter>();			
			Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));
			Type[] types = assembly.GetExportedTypes();
			// Resolved without an assembly name, which works because IConverter lives in this same
			// assembly.
			Type interfaceType = Type.GetType("TalteDex.Core.IConverter");
			foreach (Type type in types)
			{
				if (interfaceType.IsAssignableFrom(type))
				{					
					// Every exported type that implements IConverter needs a public parameterless
					// constructor, since GetConstructor returns null otherwise.
					converters.Add((IConverter)type.GetConstructor(new Type[0]).Invoke(new object[0]));
				}
			}
			return converters;
		}
    
    private IConverter load(string assemblyName, string typeName)
		{
			IConverter converter = null;			
			Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));
			Type[] types = assembly.GetExportedTypes();
			foreach (Type type in types)
			{
				if (type.FullName == typeName && type.IsAssignableFrom(Type.GetType("TalteDex.Core.IConverter")))
				{					
					converter = (IConverter)type.GetMethod("GetInstance").Invoke(null, null);
				}
			}
			return converter;
		}

		/// <summary>
		/// Gets a list of valid converters for the provided input file.
		/// </summary>
		/// <param name="filename">The filename of the input file.</param>
		/// <param name="workdirectory">The workdirectory of the conversion process.</param>
		/// <returns>A list of converters that where able to convert the provided file.</returns>
		public List<IConverter> GetValidConverters(string filename, string workdirectory)
		{
			List<IConverter> converterList = Converters;
			List<IConverter> validConverters = new List<IConverter>();

			foreach (IConverter converter in converterList)
			{
				// IsValidConverter works from these two values. For the SCORM converters it
				// unpacks the file into a folder under workdirectory once for each candidate.
				converter.SourceFilename = filename;
				converter.WorkDirectory = workdirectory;
				if (converter.IsValidConverter())
				{
					validConverters.Add(converter);
				}
			}

			return validConverters;
		}

		/// <summary>
		/// Start conversion process using a particular converter.
		/// </summary>
		/// <param name="sourceFilename">The source file.</param>
		/// <param name="targetFilename">The target file.</param>
		/// <param name="converter">The converter to be used.</param>
		/// <returns>A log instance containing processed information.</returns>
		public ConversionLog Convert(string sourceFilename, string targetFilename, IConverter converter)
		{
			// WorkDirectory is not set here, so the caller must set it first because the
			// converter's temporary folder is made under it.
			converter.SourceFilename = sourceFilename;
			converter.TargetFilename = targetFilename;
			return converter.Convert();
		}
	}
}
