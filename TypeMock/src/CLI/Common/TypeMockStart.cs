/*
 * Prepares this process's environment so that programs it starts run under the CLR profiler.
 * Execute optionally links a named coverage tool through ProfilersModel and sets the
 * profiler-enable and profiler-id variables unless ProfilerLaunchedFirst is true. It then turns
 * Target into a COMPLUS_Version value, sets the build flag and finally checks the logging
 * settings. All properties must be set before Execute, whose logging step may replace LogLevel and
 * LogPath with defaults. GetTypeMockDir gives the fallback log folder from the registry.
 */
using System;
using System.IO;

using Microsoft.Win32;

using System.Text;
using Configuration;
using TypeMock;

namespace TypeMock.CLI.Common
{
	public class TypeMockStart
	{
		/// <summary>
		/// Names of environment variables written by Execute and LogValuesAreValid; PROFILING_NAME
		/// is always set together with PROFILING_ENABLE.
		/// </summary>
		internal static readonly string PROFILING_ENABLE = "Cor_Enable_Profiling";
		internal static readonly string PROFILING_ON = "0x1";
		internal static readonly string BUILD_SERVER = "TMOCK_BUILD";
		internal static readonly string LOG_LEVEL = "TMOCK_VERBOSE";
		internal static readonly string LOG_PATH = "TMOCK_LOGPATH";
		internal static readonly string PROFILING_NAME = "COR_PROFILER";
		internal static readonly string PROFILING_GUID = "{B146457E-9AED-4624-B1E5-968D274416EC}";
		

		/// <summary>
		/// Used when LogLevel is not a single digit, and as the level when only a log path is
		/// given.
		/// </summary>
		private static readonly String LOG_LEVEL_DEFAULT = "1";
		private String logVerbose = String.Empty;
		private String logPath = String.Empty;
		private string _coverageTool = String.Empty;
		private string _net_version = String.Empty;

		public TypeMockStart()
		{
		}

		#region Properites
		public String LogLevel
		{
			get
			{
				return logVerbose;
			}
			set
			{
				logVerbose = value;
			}
		}

		public String LogPath
		{
			get
			{
				return logPath;
			}
			set
			{
				logPath = value;
			}
		}

		/// <summary>
		/// Coverage tool name: empty skips linking, "none" disables the profiler model, any other
		/// name is looked up by LinkProfiler.
		/// </summary>
		public string Link
		{
			get
			{
				return _coverageTool;
			}
			set
			{
				_coverageTool = value;
			}
		}

		bool _profilerLaunchedFirst = false;
		/// <summary>
		/// When true, Execute leaves the profiler-enable and profiler-id variables untouched.
		/// </summary>
		public bool ProfilerLaunchedFirst
		{
			get
			{
				return _profilerLaunchedFirst;
			}
			set
			{
				_profilerLaunchedFirst = value;
			}
		}
		
		public string Version
		{
			// Commas become dots, so a version such as "1,2" reads "1.2".
			get	{return MockManager.Version.Replace(",",".");}
		}

		public string Target
		{
			get
			{
				return _net_version;
			}
			set
			{
				_net_version = value;
			}
		}
		#endregion
		
		/// <summary>
		/// Returns false at once for a 1.x target, after the profiler variables are set but before
		/// COMPLUS_Version, the build flag or logging are set; otherwise returns LinkProfiler's
		/// result, and setup goes on even if linking failed.
		/// </summary>
		public bool Execute()
		{
			bool ok = true;

			if(_coverageTool.Length > 0)
			{
				ok = LinkProfiler();
			}
			
			if(!_profilerLaunchedFirst)
			{
				Environment.SetEnvironmentVariable(PROFILING_ENABLE, PROFILING_ON);
				Environment.SetEnvironmentVariable(PROFILING_NAME, PROFILING_GUID);
			}
			if (_net_version.Length > 0)
			{
				if(_net_version == "net-1.0" || _net_version == "1.0" || _net_version == "net-1.1" || _net_version == "1.1")
				{
					return false; //not supported anymore
				}
				
				// Short names map to full version strings; any other value, such as "v2.0", is
				// passed through as given.
				if (_net_version == "beta2")
					_net_version = "v2.0.50215";

				if(_net_version == "net-2.0")
					_net_version = "v2.0.50727";

				if (_net_version == "2.0")
					_net_version = "v2.0.50727";

                if (_net_version == "3.0")
                    _net_version = "v3.0";

                if (_net_version == "3.5")
                    _net_version = "v3.5";

				Environment.SetEnvironmentVariable("COMPLUS_Version",_net_version);
			}
			else
			{
				// With no Target the runtime version falls back to "v2.0.50727".
				Environment.SetEnvironmentVariable("COMPLUS_Version", "v2.0.50727");
			}
			Environment.SetEnvironmentVariable(BUILD_SERVER, "1");
			LogValuesAreValid();

			return ok;
		}

		/// <summary>
		/// Reads the default value of the registered in-process server and returns its folder, or
		/// null when that server is not registered.
		/// </summary>
		public string GetTypeMockDir()
		{
			RegistryKey classesRootkey = Registry.ClassesRoot;

			RegistryKey serverKey = RegistryAccess.OpenSubKey(classesRootkey,@"\CLSID\{E1A6A8C8-C7FA-4F97-843F-83F638EA4248}\InprocServer32", false);
			if (serverKey == null) return null;
			string path = (string)serverKey.GetValue("");

			classesRootkey.Close();
			serverKey.Close();

			return Path.GetDirectoryName(path);
		}

		#region Private functions
		/// <summary>
		/// A level must be exactly one digit, so "12" or "a" becomes "1". A level with no path
		/// takes the registry folder. A missing folder is replaced by the registry folder. A path
		/// given alone sets the level to "1". The folder message is skipped only for level "0".
		/// </summary>
		private void LogValuesAreValid()
		{
			if(logVerbose != String.Empty)
			{
				if (logVerbose.Length > 1 || logVerbose[0] < '0' || logVerbose[0] > '9')
				{
					Log.LogMessage(MessageImportance.Normal,"Bad LogVerbose value: " + logVerbose + " must be between 0-9, Using default level: " + LOG_LEVEL_DEFAULT);
					logVerbose = LOG_LEVEL_DEFAULT;
				}
				Environment.SetEnvironmentVariable(LOG_LEVEL,logVerbose);

				if(logPath == String.Empty)
				{
					logPath = GetTypeMockDir();
				}
			}

			if(logPath != String.Empty)
			{
				if( !Directory.Exists(logPath))
				{
					string typeMockDir = GetTypeMockDir();

					Log.LogMessage(MessageImportance.Normal,"Log Directory " + logPath + " does not exists, Changing to default directory: " + typeMockDir);
					logPath = typeMockDir;
				}

				Environment.SetEnvironmentVariable(LOG_PATH,logPath);
				if(logVerbose == String.Empty)
					Environment.SetEnvironmentVariable(LOG_LEVEL,LOG_LEVEL_DEFAULT);

				if(logVerbose != "0")
					Log.LogMessage(MessageImportance.Normal,"Typemock Isolator Logging to: " + logPath);
			}
		}

		/// <summary>
		/// "none" disables the model; any other name is matched only against available profilers,
		/// enabling the model on success and logging an error and returning false on failure.
		/// </summary>
		private bool LinkProfiler()
		{
			bool ok = true;

			ProfilersModel model = new ProfilersModel();
			if(_coverageTool == "none")
			{
				model.Enabled = false;
			}
			else
			{
				model.ShowOnlyAvailableProfilers = true;
				if(model.SelectByName(_coverageTool) == false)
				{
					ok = false;
					SignalLinkFailed(model);
				}
				else
					model.Enabled = true;
			}
			
			return ok;
		}

        /// <summary>
        /// Builds one error message that names the requested tool and then lists every recognized
        /// profiler, or says there are none.
        /// </summary>
        private void SignalLinkFailed(ProfilersModel model)
		{
			StringBuilder sb = new StringBuilder("Profiler: ");
			sb.Append(_coverageTool);
			sb.Append(" is not recognized or not installed on your machine\n");

			if( model.ProfilerNames.Length == 0 )
				sb.Append("There are no recognized profilers");
			else
			{
				sb.Append("Recognized Profilers:\n");
				foreach( string pname in model.ProfilerNames)
				{
					sb.Append("     " + pname + "\n");
				}
			}

			Log.LogError(sb.ToString());

		}
		
		#endregion
	}
}
