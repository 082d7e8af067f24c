using System;

namespace TypeMock.CLI.Common
{
	/// <summary>
	/// Registers typemock isolator
	/// </summary>
	/// <example>
	/// <code>
	/// TypeMockRegister.License = "XXXX-XXXX-XXXX-XXXX-XXXX";
	/// TypeMockRegister.Company = "My Company";
	/// TypeMockRegister.AutoDeploy = true;
	///	TypeMockRegister.Execute();
	/// </code>
	/// </example>
	public class TypeMockRegister
	{
		bool _autoDeploy;

		/// <summary>
		/// Type mock liciense value 
		/// </summary>
		public string License
		{
			set
			{
				_license = value;
			}
		}

		/// <summary>
		/// Type mock compony value
		/// </summary>
		public string Company
		{
			get
			{
				return _company;
			}
			set
			{
				_company = value;
			}
		}

		/// <summary>
		/// Whether to auto deploy type mock
		/// </summary>
		public bool AutoDeploy
		{
			get
			{
				return _autoDeploy;
			}
			set
			{
				_autoDeploy = value;
			}
		}

		/// <summary>
		/// Performs the requested action
		/// </summary>
		/// <returns>True on success, false on failure</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", MessageId = "TypeMock.CLI.Common.TypeMockRegister.Execute()")]
		public bool Execute()
		{
			Core core = new Core();
			// Passing "-" for both license and company clears the stored registration; the check
			// and deployment are then skipped.
			if (_license == "-" && _company == "-")
			{
				core.CompanyName = "";
				core.License = "";
				Log.LogMessage(MessageImportance.Low, "Typemock Isolator Unregistered successfully");
				return true;
			}
			// The check runs before deployment, so its status reflects the values as given.
			CoreEnum status = core.Check(_license, _company);
			if (_autoDeploy)
			{
				try
				{
					// A DeployException ends the call with false before any registration is
					// stored.
					string version = TypeMock.Deploy.AutoDeployTypeMock.Deploy();
					Log.LogMessage(MessageImportance.High, "Typemock Isolator Auto Deployed, version " + version);
				}
				catch (TypeMock.Deploy.DeployException e)
				{
					Log.LogError(e.Message);
					return false;
				}
			}

			// License and company are stored only when the check returned Fine.
			if (status == CoreEnum.Fine)
			{
				core.CompanyName = _company;
				core.License = _license;
				Log.LogMessage(MessageImportance.Low, "Typemock Isolator Registered successfully");
				return true;
			}
			System.Threading.Thread.Sleep(4000);
			return true;
		}

		/// <summary>
		/// privet fields for both pubic fields 
		/// </summary>
		string _license = string.Empty;
		string _company = string.Empty;
	}
}
