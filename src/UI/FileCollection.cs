/*
 * Keeps IFile entries in the inherited _list, accepting only non-null Instrument objects, and
 * raises OnListChanged after each add or real removal.
 */
using System;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Represents a list of instruments.
	/// </summary>
	public class FileCollection : EventCollectionBase
	{
		public IFile this[int index]
		{
			get { return (IFile) _list[index]; }
		}

		public void Add(IFile file)
		{
			if (file == null)
				throw new ArgumentNullException();

			if (! (file is Instrument))
				throw new ArgumentOutOfRangeException();

			_list.Add(file);
			OnListChanged(EventArgs.Empty);
		}

		public void Remove(IFile file)
		{
			// Removing null or an absent file does nothing and raises no event.
			if (file != null && _list.Contains(file))
			{
				_list.Remove(file);
				OnListChanged(EventArgs.Empty);
			}
		}
	}
}
