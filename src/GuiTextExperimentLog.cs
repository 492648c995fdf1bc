/*
 * A text experiment log with no next log in the chain, writing to the given stream; disposal only
 * suppresses finalization.
 */
using System;
using DRADEREX.Model3500.UI;

namespace DRADEREX.Model3500
{
	public class GuiTextExperimentLog : TextExperimentLog
	{
		public GuiTextExperimentLog(IExperimentLogTextStream stream) : base(null)
		{
			Init(stream);
		}

		protected override void Dispose(bool disposing)
		{
			GC.SuppressFinalize(this);
		}
	}
}
