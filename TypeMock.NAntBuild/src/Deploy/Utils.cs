/*
 * Shared helpers for the deploy code. They check that the required files exist in a directory,
 * write the install directory and version to the registry, and register native DLLs through
 * regsvr32. They also open the TypeMock.NET key under HKLM, using the Wow6432Node path when that
 * key exists.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.EnterpriseServices;
using System.EnterpriseServices.Internal;
using Microsoft.Win32;
using System.Resources;
using Configuration;

namespace TypeMock.Deploy
{
	/// <summary>
	/// contains common isolator api
	/// </summary>
	internal class Utils
	{
		/// <summary>
		/// Every file here must be present in the source directory; the first one that is missing
		/// throws DeployException.
		/// </summary>
		private static readonly string[] RequiredFiles = new string[] {"TypeMock.dll", "Configuration.dll","namespaces.dat", "typemockconfig.xml", "TypeMock.Configuration.exe","Typemock.ArrangeActAssert.dll","Typemock.Isolator.VisualBasic.dll","Typemock.Interceptors.dll","exclude.dat"};

		internal const string ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY = "AutoDeployedTypeMock";
		internal const string ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY = "AutoDeployedInterceptors";
		internal const string ISOLATOR_CURRENTVERSION_REGKEY="CurrentVersion";
		internal const string ISOLATOR_INSTALLDIR_REGKEY="InstallDir";

		
		internal static void VerifyFilesExist (string directory)
		{
			foreach (string file in RequiredFiles)
			{
				ValidateFileExists (Path.Combine (directory, file)); 
			}
		}

		internal static void ValidateFileExists (string file)
		{
			if (!File.Exists (file)) 
			{
				throw (new DeployException("*** Typemock Isolator Cannot be deployed, following file is required: " + file)); 
			}		

		}

		/// <summary>
		/// InstallDir is stored with a trailing backslash. Commas in the version become dots, so a
		/// version of 1,2,3,4 is stored and returned as 1.2.3.4.
		/// </summary>
		internal static string WriteSettingsToRegistry(RegistryKey key, string directory)
		{
			// write the install dir and version to the registry
			RegistryAccess.SetNamedValue (key, ISOLATOR_INSTALLDIR_REGKEY,  directory + "\\");
		
			string version = MockManager.Version.Replace (',', '.');
			RegistryAccess.SetNamedValue (key, ISOLATOR_CURRENTVERSION_REGKEY, version);
			
			return version; 
		}
		

		/// <summary>
		/// Runs regsvr32 from the system folder with /s so no dialog appears. Both paths are quoted
		/// so that spaces in them survive.
		/// </summary>
		internal static bool RegisterDll(string dllpath)
		{
			using (System.Diagnostics.Process process = new Process())
			{
				ProcessStartInfo info = new ProcessStartInfo();
				info.FileName =	"\"" + Path.Combine (
					Environment.GetFolderPath(Environment.SpecialFolder.System),"regsvr32.exe") + "\"";  
				info.Arguments = "/s \"" + dllpath + "\"";
				info.CreateNoWindow = true; 
				info.UseShellExecute = false; 
				process.StartInfo = info;
				process.Start();
				// Returns false if regsvr32 is still running after 2 seconds or exited with an error
				// code.
				return process.WaitForExit (2000) && process.ExitCode == 0;
			}
		}

		internal static bool RegisterIsolatorProfilerDlls (string installDir)
		{
			bool registered = RegisterDll (Path.Combine (installDir, @"x86\ProfileLinker.dll"))
				& RegisterDll (Path.Combine (installDir, @"x86\MockWeaver.dll"));
			// The x86 DLLs are always registered; the x64 ones only when that folder exists.
			// Every DLL is tried; false means one of them was not registered.
			if (Directory.Exists (Path.Combine (installDir, @"x64")))
			{
				registered &= RegisterDll (Path.Combine (installDir, @"x64\ProfileLinker.dll"))
					& RegisterDll (Path.Combine (installDir, @"x64\MockWeaver.dll"));
			}
			return registered;
		}
		/// <summary>
		/// The caller owns the returned key and must close it; the methods in AutoDeployTypeMock
		/// close it in finally blocks.
		/// </summary>
		internal static RegistryKey CreateTypemockKey()
		{
			RegistryKey key = null;			
			if (Is64BitMachine())
			{
				key = RegistryAccess.CreateSubKey (Registry.LocalMachine, @"SOFTWARE\Wow6432Node\TypeMock\TypeMock.NET");
			}
			else
			{
				key = RegistryAccess.CreateSubKey (Registry.LocalMachine, @"SOFTWARE\TypeMock\TypeMock.NET");
			}
			return key;
		}

		/// <summary>
		/// A 64-bit machine is detected only by whether HKLM\SOFTWARE\Wow6432Node can be opened;
		/// the key opened for the check is closed again.
		/// </summary>
		internal static bool Is64BitMachine()
		{
			RegistryKey key = null; 			
			try
			{
				key = Registry.LocalMachine.OpenSubKey (@"SOFTWARE\Wow6432Node", false);
				return (key != null);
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
