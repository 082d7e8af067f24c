/*
 * Internal package kinds: None is zero, SharePoint is one.
 */
namespace TypeMock
{
	internal enum PackageType
	{
		None		= 0,
		SharePoint	= 1
	}
}
