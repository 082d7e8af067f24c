using System;

namespace TypeMock.Deploy
{
	/// <summary>
	/// Summary description for DeployException.
	/// </summary>
	internal class DeployException : Exception 
	{
		#region Ctors
		/// <summary>
		/// Thrown by Utils.ValidateFileExists when a required file is missing.
		/// </summary>
		public DeployException(string message) : base(message)
		{
		}
		#endregion
	}
}
