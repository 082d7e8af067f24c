using NAnt.Core;
using NAnt.Core.Attributes;

using System;
using System.Security;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;

namespace TypeMock.NAntBuild
{
	/// <summary>
    /// Used by typemock to startup its profiler.
	/// </summary>
	/// <remarks>
	/// TypeMock's start task allows you to specify what kind of code 
	/// coverage you'd like to perform during the unit tests. This allows
	/// us to do so by registering the correct profiler <i>way</i> before 
	/// the running the tests.
	/// </remarks>
	/// <example>
	///   <para>Start Typemock and configure the code profiler.</para>
	///   <code>
	/// <target name="initialize">
	///   <typemockstart link="NCover"/>
	/// </target>
	///   </code>
	/// </example>
	[TaskName("typemockstart")]
	public class TypeMockStartTask : Task
	{
        /// <summary>
        /// coverage tool linking name
        /// </summary>
        internal static readonly string PROFILING_ENABLE = "Cor_Enable_Profiling";
        /// <summary>
        /// coverage tool linking value
        /// </summary>
        internal static readonly string PROFILING_ON = "0x1";
        /// <summary>
        /// An external param that runs typemock in a build server mode that logs all actions
        /// </summary>
        internal static readonly string BUILD_SERVER = "TMOCK_BUILD";

        internal static readonly string LOG_LEVEL = "TMOCK_VERBOSE";
        internal static readonly string LOG_PATH = "TMOCK_LOGPATH";
        private static readonly string LOG_LEVEL_DEFAULT = "1";
        private string logVerbose = string.Empty;
        private string logPath = string.Empty;

        /// <summary>
        /// Typemock's coverage tool linking constant
        /// </summary>
        internal static readonly string PROFILING_NAME = "COR_PROFILER";
        /// <summary>
        /// Typemock's coverage tool linking constant
        /// </summary>
        internal static readonly string PROFILING_GUID = "{B146457E-9AED-4624-B1E5-968D274416EC}";
        /// <summary>
        /// api to set environemnt variables.
        /// </summary>
        [DllImport ( "Kernel32.dll" , SetLastError = true )]
        private static extern int SetEnvironmentVariable ( string name , string value );

        /// <summary>
        /// Set the Log verbose 1-9
        /// </summary>
        [TaskAttribute("loglevel", Required = false)]
        public string LogLevel
        {
            get { return logVerbose; }
            set { logVerbose = value; }
        }

        /// <summary>
        /// Set the Log path 
        /// </summary>
        [TaskAttribute("logpath", Required = false)]
        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }

        private string _coverageTool = string.Empty;

        /// <summary>
        /// Gets the Code Profiler to use.
        /// </summary>
        [TaskAttribute("link", Required = false)]
        public string Link {
            get { return _coverageTool; }
            set { _coverageTool = value; }
        }

        bool _profilerLaunchedFirst = false;

        /// <summary>
        /// Gets and sets ProfilerLaunchedFirst
        /// </summary>
        /// <value>ProfilerLaunchedFirst</value>
        [TaskAttribute("profilerlaunchedfirst", Required = false), BooleanValidator()]
        public bool ProfilerLaunchedFirst
        {
            get { return _profilerLaunchedFirst; }
            set { _profilerLaunchedFirst = value; }
        }




        [BuildElement("version")]

        /// <summary>
        /// Gets or sets the version of the typemock framework.
        /// </summary>
        /// <value>
        /// The Typemock Framework version.
        /// </value>
        public string Version
        {
            get { return MockManager.Version.Replace(",", "."); }
        }



        private string _net_version = string.Empty;
        /// <summary>
        /// Gets or sets the target .NET runtime version.
        /// </summary>
        [TaskAttribute("target", Required = false)]
        public string Target
        {
            get { return _net_version; }
            set { _net_version = value; }
        }




        /// <summary>
        /// Executes this task.
        /// </summary>
        protected override void ExecuteTask()
        {
            // set env variables

            bool result = true;
            // An empty link leaves coverage linking untouched; a failed link is reported only
            // after the environment has been set.
            if (_coverageTool.Length > 0)
            {
                result = LinkProfiler();
            }

            // Without profilerlaunchedfirst, this task itself turns on CLR profiling and names
            // this product's profiler CLSID for child processes.
            if (_profilerLaunchedFirst == false)
            {
                // These go through the Win32 API, not Environment, so they change only this
                // process's block; a failure return is ignored.
                SetEnvironmentVariable(PROFILING_ENABLE, PROFILING_ON);
                SetEnvironmentVariable(PROFILING_NAME, PROFILING_GUID);
            }

            if (_net_version.Length > 0)
            {
                // 1.0 and 1.1 are refused outright; every other value that is not mapped below is
                // passed through unchanged.
                if (_net_version == "net-1.0" || _net_version == "1.0" || _net_version == "net-1.1" || _net_version == "1.1")
                {
                    throw new BuildException(".Net Version not supported.", Location);
                }
                // for beta ..... vs2005
                if (_net_version == "beta2")
                {
                    _net_version = "v2.0.50215";
                }
                if (_net_version == "net-2.0")
                {
                    _net_version = "v2.0.50727";
                }
                if (_net_version == "2.0")
                {
                    _net_version = "v2.0.50727";
                }
                if (_net_version == "3.0")
                {
                    _net_version = "v3.0";
                }
                
                if (_net_version == "3.5")
                {
                    _net_version = "v3.5";
                }
                
                // this is for the unattended coverage to run from 1.1/2.0 service
                Environment.SetEnvironmentVariable ( "COMPLUS_Version" , _net_version );
            }
            else
            {
                // this is for the unattended coverage to run from 1.1/2.0 service
                Environment.SetEnvironmentVariable ( "COMPLUS_Version" , "v2.0.50727" );
            }

            SetEnvironmentVariable ( BUILD_SERVER , "1" );

            LogValuesAreValid();
            

            // The failure is thrown last, so the environment and log settings are already written
            // even when linking fails.
            if (!result)
            {
                throw new BuildException ( "Error Starting Typemock Isolator." , Location );
            }

        }
        /// <summary>
        /// Reads the directory of the COM server registered under this CLSID, or null when the key
        /// is missing.
        /// </summary>
        public string GetTypeMockDir()
        {
            RegistryKey keyClassRoot = Registry.ClassesRoot;
            RegistryKey keyCLSID = Configuration.RegistryAccess.OpenSubKey ( keyClassRoot , "\\CLSID\\{E1A6A8C8-C7FA-4F97-843F-83F638EA4248}\\InprocServer32" , false );
            if ( keyCLSID == null ) return null;
            string path = ( string )keyCLSID.GetValue ( "" );
            keyClassRoot.Close ();
            keyCLSID.Close ();

            return Path.GetDirectoryName(path);
        }
        #region Private APIs
        /// <summary>
        /// Normalises loglevel to one digit and logpath to an existing directory, then publishes
        /// both as environment variables.
        /// </summary>
        private void LogValuesAreValid()
        {
            // confirm log verbose is a value number
            if (logVerbose != string.Empty)
            {
                // Anything other than a single character 0-9 falls back to level 1, e.g. "10" or
                // "a".
                if (logVerbose.Length > 1 || logVerbose[0] < '0' || logVerbose[0] > '9')
                {
                    Log(Level.Info, "Bad LogVerbose value: " + logVerbose + " must be between 0-9, Using default level: " + LOG_LEVEL_DEFAULT);
                    logVerbose = LOG_LEVEL_DEFAULT;
                }
                // we have a value, set environment variable
                SetEnvironmentVariable(LOG_LEVEL, logVerbose);
                // A level given with no path logs to the product's install directory.
                if (logPath == string.Empty)
                {
                    // set default value
                    logPath = GetTypeMockDir();
                }

            }

            if (logPath != string.Empty)
            {
                // if no log dir exists, fall back to the default directory
                if (!Directory.Exists(logPath))
                {
                    string defaultDir = GetTypeMockDir();
                    Log(Level.Info, "Log Directory " + logPath + " does not exists, Changing to default directory: " + defaultDir);
                    logPath = defaultDir;
                }
                // now we have a valid vlog dir, set environment
                SetEnvironmentVariable(LOG_PATH, logPath);
                // A path given with no level implies level 1.
                if (logVerbose == string.Empty)
                {
                    SetEnvironmentVariable(LOG_LEVEL, LOG_LEVEL_DEFAULT);
                }

                // Level 0 still sets the path but does not announce it.
                if (logVerbose != "0")
                {
                    Log(Level.Info, "Typemock Isolator Logging to: " + logPath);
                }
            }
        }

        /// <summary>
        /// Returns false only when a named profiler is not found; "none" disables linking and
        /// always succeeds.
        /// </summary>
        private bool LinkProfiler()
        {
            bool result = true;
            Configuration.ProfilersModel model = new Configuration.ProfilersModel();
            if (_coverageTool == "none")
            {
                model.Enabled = false;
            }
            else
            {
                // Restricting to available profilers makes SelectByName fail for tools that are
                // known but not installed.
                model.ShowOnlyAvailableProfilers = true;
                if (!(model.SelectByName(_coverageTool)))
                {
                    result = false;

                    SignalLinkFailed(model);
                }
                else
                {
                    model.Enabled = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the names the model knows, so the build log shows which link values would have
        /// worked.
        /// </summary>
        private void SignalLinkFailed(Configuration.ProfilersModel model)
        {
            StringBuilder builder = new StringBuilder("Profiler: ");
            builder.Append(_coverageTool);
            builder.Append(" is not recognized or not installed on your machine\n");
            if (model.ProfilerNames.Length == 0)
            {
                builder.Append("There are no recognized profilers");
            }
            else
            {
                builder.Append("Recognized Profilers:\n");
                foreach (string name in model.ProfilerNames)
                {
                    builder.Append("     " + name + "\n");
                }
            }
            Log(Level.Error, builder.ToString());
        }
        #endregion


    }


}
