using System;
using System.Xml;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Stores a data file for an instrument. An instrument may or may not
	/// be associated with a file (instruments can work without files).
	/// The file might not hold valid data depending on the history of 
	/// measurements done by the instrument.
	/// </summary>
	public class FileCore
	{
		private static int _nextFileNumber = 1;

		private InstrumentType _type;
		private string _filename;
		private int _fileNumber;


		public bool IsNamedFile
		{
			get { return (null != _filename); }
		}

		public string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}


		public FileCore(InstrumentType type)
		{
			_type = type;
			_fileNumber = _nextFileNumber++;
		}

		public void Save(Program program)
		{
			if (program == null)
				throw new ArgumentNullException();

			if (! IsNamedFile)
				throw new ApplicationException("File name not specified.");

			// Serialize.
			Serializer s = Serializer.Instance;
			XmlDocument doc = s.BuildXmlFile(program);
			// Save.
			doc.Save(_filename);
		}

		public void SaveAs(Program program, string filename)
		{
			if (program == null || filename == null)
				throw new ArgumentNullException();
			filename = filename.Trim();
			if (filename.Length < 1)
				throw new ArgumentOutOfRangeException();

			// Serialize.
			Serializer s = Serializer.Instance;
			XmlDocument doc = s.BuildXmlFile(program);
			// Save.
			doc.Save(filename);
			_filename = filename;
		}


		// Return a string to identify the data file.  If there is a filename,
		// return path\filename, otherwise, return something to indicate that
		// this is the "data" file for an unnamed program.
		public string InstrumentString()
		{
			// If there's a filename, don't completely specify the whole path,
			// to keep the window from getting too wide.
			if (_filename != null && _filename.Length > 0)
			{
				if (_filename.Length > 40)
					return _filename.Substring(0, 10) + " ... " + 
						_filename.Substring(_filename.Length - 25, 25);
				return _filename;
			}
			// If there's no filename, identify this as the
			// Xth data file we've seen (this way there won't be confusion when two
			// instruments share the same data file, but don't have the file name for
			// it yet).
			return "New Data File #" + _fileNumber;
		}


		// Return a string to idenfity the program type.
		public string ProgramString()
		{
			switch (_type)
			{
				case InstrumentType.Model3500:
					return "Model 3500 Program";
				case InstrumentType.Model3600:
					return "Model 3600 Program";
				default:
					return "Unknown Program";
			}
		}
	}
}
