/*
 * Outcome codes with explicit values; Unknown is zero, the default.
 */
namespace Licensing
{
	public enum ResultCode
	{
		Unknown = 0,
		Success = 1,
		Pending = 2,
		Failed = 3,
		Expired = 4
	}
}
