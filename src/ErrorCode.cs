namespace DRADEREX.Model3500
{
	/// <summary>
	/// Status codes raised by this program itself rather than by the driver library.
	/// </summary>
	public class ErrorCode
	{
		public const uint P5_CommandNotAcknowledged = 1000;

		private ErrorCode() {}
	}
}
