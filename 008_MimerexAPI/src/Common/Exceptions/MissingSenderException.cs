namespace Mimerex.API.Common.Exceptions
{
	/// <summary>
	/// Represents an exception thrown when sender is missing for message send request.
	/// </summary>
	public class MissingSenderException : Exception
	{
		/// <summary>
		/// Represents an exception thrown when sender is missing for message send request.
		/// </summary>
		public MissingSenderException()
		{
		}

		/// <summary>
		/// Represents an exception thrown when sender is missing for message send request.
		/// </summary>
		/// <param name="message">The message that provides the detailed reason of the exception.</param>
		public MissingSenderException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Represents an exception thrown when sender is missing for message send request.
		/// </summary>
		/// <param name="message">The message that provides the detailed reason of the exception.</param>
		/// <param name="innerException">Inner Exception</param>
		public MissingSenderException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
