/*
 * NAnt task "typemockregister" that checks a license against a company name and stores both when
 * the check succeeds. It can also auto-deploy Isolator from the task's own folder. A license and
 * company of "-" clear the stored registration instead.
 */
using System;
using NAnt.Core;
using NAnt.Core.Attributes;
using System.Threading;

namespace TypeMock.NAntBuild
{
    [TaskName("typemockregister")]
    public class TypeMockRegisterTask : Task
    {
        private string _license = string.Empty;
        private string _company = string.Empty;
        /// <summary>
        /// The default is false, so deployment only happens when the build file asks for it.
        /// </summary>
        private bool _autoDeploy;


        /// <summary>
		/// Set License Key 
		/// </summary>
		[ TaskAttribute ( "license" , Required = true ) ]
		public string License
		{
			set { _license = value; }
		}

		/// <summary>
		/// Set Company Name
		/// </summary>
		[ TaskAttribute ( "company" , Required = true ) ]
		public string Company
		{
			get { return _company; }
			set { _company = value; }
		}
        [TaskAttribute("autodeploy", Required = false)]
        public bool AutoDeploy
        {
            get { return _autoDeploy; }
            set { _autoDeploy = value; }
        }

		/// <summary>
		/// Executes this task.
		/// </summary>
		protected override void ExecuteTask ()
		{
			Core core = new Core ();

			// Check if need to unregister
			if (_license == "-" && _company == "-")
			{
				core.CompanyName = "";
				core.License = "";
				Log ( Level.Info , "Typemock Isolator unregistered successfully" );
				return;
			}


			// register it
			CoreEnum retVal = core.Check( _license , _company );

            // Deployment runs whatever the check returned. A DeployException becomes a
            // BuildException that stops the task before any license is stored.
            if (_autoDeploy)
            {
                
               
                try
                {
                    
                    String installVersion = Deploy.AutoDeployTypeMock.Deploy();
                    Log(Level.Info, "Typemock Isolator Auto Deployed, version " + installVersion);
                }
                catch (Deploy.DeployException e)
                {
                    Log(Level.Error, e.Message);
                    throw new BuildException("Error Deploying Typemock Isolator, " + e.Message, Location);
                }
            }

			if (retVal == CoreEnum.Fine )
			{
				core.CompanyName = _company;
				core.License = _license;
				Log ( Level.Info , "Typemock Isolator Registered successfully" );
			}
			else 
			{
				// A failed check stores nothing and fails no build; the task only waits four
				// seconds before returning.
				System.Threading.Thread.Sleep(4000);
			}
		}


    }
}
