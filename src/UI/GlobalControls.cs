using System;
using System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Create defaults for the global controls as well as some member variables.
	/// </summary>
	public partial class GlobalControls : UserControl
	{
		protected Program _program;


		#region IGlobalControls

		public virtual Program Program
		{
			get
			{
				return _program;
			}

			set
			{
				if ((object) value != (object) _program)
				{
					// Return off the event monitor we've set up;
					if (_program != null)
					{
						_program.DataChanged -= new EventHandler(program_DataChanged);
						_program.Instrument.StatusChanged -= new EventHandler(instrument_StatusChanged);
					}
					// Switch the program.
					_program = value;
					// Set up interest in the new program.
					if (_program != null)
					{
						_program.DataChanged += new EventHandler(program_DataChanged);
						_program.Instrument.StatusChanged += new EventHandler(instrument_StatusChanged);
					}

					RefreshControls();
				}
			}

		}

		public virtual InstrumentType InstrumentType
		{
			get
			{
				return InstrumentType.Unknown;
			}
		}

		#endregion


		protected virtual void RefreshControls()
		{
		}

		protected virtual void program_DataChanged(object sender, EventArgs e)
		{
			RefreshControls();
		}

		protected virtual void instrument_StatusChanged(object sender, EventArgs e)
		{
			RefreshControls();
		}
	}
}
