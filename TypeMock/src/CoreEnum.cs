/*
 * Internal set of six named states with default values.
 */
namespace TypeMock {
	internal enum CoreEnum 
	{
		Fine,
		OutOfDate,
		Failed,
		Demo,
		BetaOutOfDate,
		Professional
	}
}
