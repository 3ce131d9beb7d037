/*
 * Error kinds; None comes first, so it is the default value zero.
 */
namespace Licensing
{
	public enum ErrorCategory
	{
		None,
		Network,
		Authentication,
		Validation,
		Server,
		Timeout,
		Configuration,
		Licensing,
		Unknown
	}
}
