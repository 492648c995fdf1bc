namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// The program files open in this application, shared by all its windows.
	/// </summary>
	public class App
	{
		private static FileCollection _files = new FileCollection();

		public static FileCollection Files
		{
			get { return _files; }
		}

		private App() {}
	}
}
