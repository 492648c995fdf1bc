using System;
using System.Text;

namespace DRADEREX.Model3500
{
	/// <summary>
	/// Thrown by methods which attempt to communicate with
	/// an instrument which do not complete with a success
	/// status code.
	/// </summary>
	/// <remarks>The message includes the instrument name, if
	/// available, as well as the error status itself.</remarks>
	public class InstrumentException : Exception
	{
		#region Fields

		private uint status;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance with the specifed status code.
		/// </summary>
		/// <param name="status">Status code from the 3500 API.</param>
		public InstrumentException(uint status) : base(BuildMessage(status))
		{
			this.status = status;
		}

		/// <summary>
		/// Initializes a new instance with the specifed status code
		/// and instrument name.
		/// </summary>
		/// <param name="status">Status code from the 3500 API.</param>
		/// <param name="instrName">Name of instrument.</param>
		public InstrumentException(uint status, string instrName) : base(BuildMessage(status, instrName))
		{
			this.status = status;
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Constructs the final message string given a status code.
		/// </summary>
		/// <param name="status">Status code from the 3500 API.</param>
		/// <returns>Final message.</returns>
		public static string BuildMessage(uint status)
		{
			return BuildMessage(status, null);
		}

		/// <summary>
		/// Constructs the final message string given a status code.
		/// </summary>
		/// <param name="status">Status code from the 3500 API.</param>
		/// <param name="instrName">Name of instrument.</param>
		/// <returns>Final message.</returns>
		public static string BuildMessage(uint status, string instrName)
		{
			if(instrName != null)
			{
				instrName = instrName.Trim();
				if(instrName.Length < 1) instrName = null;
			}

			string reason = null;

			switch(status)
			{
				case 224:
					reason = "Invalid Protocol";
					break;

				default:
					break;
			}

			StringBuilder messageBuilder = new StringBuilder();

			messageBuilder.Append("Unable to communicate with instrument");

			if(instrName != null)
			{
				 messageBuilder.Append(" '");
				 messageBuilder.Append(instrName);
				 messageBuilder.Append("'");
			}

			messageBuilder.Append(".\r\nThe error was: ");
			messageBuilder.Append(reason);
			messageBuilder.Append(" [");
			messageBuilder.Append(status.ToString());
			messageBuilder.Append("]");

			return messageBuilder.ToString();
		}

		#endregion Static methods

		#region Properties

		public uint StatusCode
		{
			get { return status; }
		}

		#endregion Properties;
	}
}
