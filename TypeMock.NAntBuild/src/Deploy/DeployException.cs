/*
 * Carries a deploy failure message; the register task logs it and wraps it in a BuildException.
 */
using System;

namespace TypeMock.Deploy
{
	internal class DeployException : Exception
	{
		public DeployException(string message) : base (message)
		{
		}
	}
}
