using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Configuration;

namespace TypeMock.Deploy
{
	/// <summary>
	/// Summary description for Utils.
	/// </summary>
	internal class Utils
	{
		/// <summary>
		/// important files for the deployment to succeed
		/// </summary>
        static readonly String [] RequiredFiles =   {
														"TypeMock.dll"
														, "Configuration.dll"
														//* otherwise TypeMock.dll fails because it can't access configuration database
														, "namespaces.dat"
														, "typemockconfig.xml"
														, "TypeMock.Configuration.exe"
														, "Typemock.ArrangeActAssert.dll"
														, "Typemock.Isolator.VisualBasic.dll"
														, "Typemock.Interceptors.dll"
														, "exclude.dat"
													};
		// although it's simpler to use  the dll explicity, having a constants makes it clearer that we're go to the registry
		internal const String ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY			= "AutoDeployedTypeMock";
		internal const String ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY = "AutoDeployedInterceptors";

		internal const String ISOLATOR_CURRENTVERSION_REGKEY	= "CurrentVersion";
		internal const String ISOLATOR_INSTALLDIR_REGKEY			= "InstallDir";

		/// <summary>
		/// Verifies all the files required for deployment exist. 
		/// </summary>
		/// <param name="directory"></param>
		internal static void VerifyFilesExist ( string directory )
		{
			foreach (string fileName in RequiredFiles)
			{
				ValidateFileExists( System.IO.Path.Combine(directory, fileName ) );
			}
		}

		internal static void ValidateFileExists(string file)
		{
			if (!File.Exists (file))
			{
				throw new DeployException("*** Typemock Isolator Cannot be deployed, following file is required: " + file );
			}
		}
 
		internal static string WriteSettingsToRegistry(RegistryKey key, string directory)
		{
			// A trailing backslash is appended, so the stored folder is always directory plus a
			// backslash.
			RegistryAccess.SetNamedValue(key, ISOLATOR_INSTALLDIR_REGKEY, directory + "\\" );
		
			//NOTE: the version number is currently stored separated by comma e.g. 4,0,0,625											
			string version = MockManager.Version.Replace(',', '.');
			RegistryAccess.SetNamedValue(key, ISOLATOR_CURRENTVERSION_REGKEY,  version);
			return version;

		}
  

        internal static bool RegisterDll(string dllpath)
        {
            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The path is quoted because the system folder path may contain spaces.
                startInfo.FileName = "\"" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "regsvr32.exe") + "\"";
                startInfo.Arguments = "/s \"" + dllpath + "\"";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                process.StartInfo = startInfo;
                process.Start();
                // This waits at most 2000 ms. A false result means regsvr32 is still running or
                // exited with an error code.
                return process.WaitForExit((int)TimeSpan.FromSeconds(2).TotalMilliseconds) && process.ExitCode == 0;
            }
        }

        internal static bool RegisterIsolatorProfilerDlls(string installDir)
        {
            // Both x86 DLLs are always registered. The x64 copies are registered only when an x64
            // folder exists. Every DLL is tried; false means one of them was not registered.
            bool registered = Utils.RegisterDll(Path.Combine(installDir, "x86\\ProfileLinker.dll"))
                & Utils.RegisterDll(Path.Combine(installDir, "x86\\MockWeaver.dll"));

            if (Directory.Exists(Path.Combine(installDir, "x64")))
            {
                registered &= Utils.RegisterDll(Path.Combine(installDir, "x64\\ProfileLinker.dll"))
                    & Utils.RegisterDll(Path.Combine(installDir, "x64\\MockWeaver.dll"));
            }
            return registered;
        }

		internal static RegistryKey CreateTypemockKey()
		{
			RegistryKey key = null;
			// On 64-bit Windows the key goes under Wow6432Node, the view seen by 32-bit processes.
			if( Is64BitMachine() ) 
			{
				key = RegistryAccess.CreateSubKey( Registry.LocalMachine, "SOFTWARE\\Wow6432Node\\TypeMock\\TypeMock.NET" );
			}
			else
			{
				key = RegistryAccess.CreateSubKey( Registry.LocalMachine, "SOFTWARE\\TypeMock\\TypeMock.NET" );
			}
			return key;
		}

		/// <summary>
		/// Indicates if the machine is a 64bit machine
		/// </summary>
		/// <returns></returns>
		internal static Boolean Is64BitMachine()
		{
			RegistryKey key = null;
			try
			{
				// The presence of the Wow6432Node key is used as the test for a 64-bit machine.
				key = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Wow6432Node" );

				return key != null ;
			}
			finally
			{
				if (key != null) 
				{
					key.Close();
				}
			}
		}
	}
}
