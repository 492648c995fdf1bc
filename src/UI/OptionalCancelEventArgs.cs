namespace DRADEREX.Model3500.UI
{
	using System;

	/// <summary>
	/// Use this to allow the IAppUI.OutputFile or EnumIO.EnumFile events to
	/// be cancelled.
	/// </summary>
	public class OptionalCancelEventArgs : System.EventArgs
	{
		/// <summary>
		/// Default is to work just like CancelEventArgs;
		/// </summary>
		/// <param name="allowCancel">True to allow the Cancel flag to be
		/// applied.</param>
		public OptionalCancelEventArgs(bool allowCancel)
		{
			_isCancelAllowed = allowCancel;
		}

		private bool _cancel = false;
		private bool _isCancelAllowed;

		/// <summary>
		/// Set to true to cancel the event.
		/// </summary>
		public bool Cancel
		{
			get
			{
				return this._isCancelAllowed ? this._cancel : false;
			}
			set
			{
				if (this._isCancelAllowed)
				{
					this._cancel = value;
				}
				else
				{
					throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// Determines if the <see cref="Cancel"/> property can be set true.
		/// </summary>
		public bool IsCancelAllowed
		{
			get
			{
				return this._isCancelAllowed;
			}
		}
	}
}
