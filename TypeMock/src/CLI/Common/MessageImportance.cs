namespace TypeMock.CLI.Common
{
	/// <summary>
	/// Importance of a logged message.
	/// </summary>
	public enum MessageImportance
	{
		/// <summary>
		/// Low important message (will only show with verbose setting)
		/// </summary>
		Low = 0,
		/// <summary>
		/// High important message (will always show up,even with non-verbose)
		/// </summary>
		High = 1,
		/// <summary>
		/// Normal importance 
		/// </summary>
		Normal = 2
	}
}
