using System;
using Configuration;

namespace TypeMock.CLI.Common
{
	/// <summary>
	/// Restores TypeMock evn.variables 
	/// </summary>
	/// <example>
	/// <code>
	/// TypeMockStop.Undeploy = true;
	///	TypeMockStop.Execute();
	/// </code>
	/// </example>
	public class TypeMockStop
	{

		// Disables the typemock.NET profiler
		static readonly string PROFILING_OFF = "0";

		bool _unDeploy;

		/// <summary>
		/// UnDeploy type mock deployment 
		/// </summary>
		public bool Undeploy
		{
			get
			{
				return _unDeploy;
			}
			set
			{
				_unDeploy = value;
			}
		}

		/// <summary>
		/// Performs the requested action
		/// </summary>
		/// <returns>True on success, false on failure</returns>
		public bool Execute()
		{
			//Disable the environment variable pf .NET profiling
			System.Environment.SetEnvironmentVariable(TypeMockStart.PROFILING_ENABLE, PROFILING_OFF);
			// The environment variable and the profiler model are both switched off on every call,
			// whether or not undeploy is requested.
			ProfilersModel profilersModel = new ProfilersModel();
			profilersModel.Enabled = false; 
			if (_unDeploy)
			{
				string retError = TypeMock.Deploy.AutoDeployTypeMock.Unpublish();
				// An empty string means the unpublish succeeded; an error is only logged and does
				// not change the result.
				if (retError.Length > 0)
				{
					Log.LogMessage(MessageImportance.High, "Error un-deploying Typemock Isolator\n" + retError);
				}
				else
				{
					Log.LogMessage(MessageImportance.High, "Typemock Isolator UnDeployed ");
				}
			}
			return true;
		}
	}
}
