/*
 * Deploys the Isolator from the folder holding the running assembly. It checks that the required
 * managed and native files exist, removes the GAC copies from the install folder recorded in the
 * registry, and installs TypeMock.dll and Configuration.dll into the GAC. It then writes the new
 * folder and version to the registry and registers the profiler DLLs. A missing file or a failed
 * profiler registration throws DeployException, and the Typemock registry key is closed in a
 * finally block either way.
 */
using System;

namespace TypeMock.CLI.Common
{
	using System;
	using System.IO;
	using System.Reflection;
	using Microsoft.Win32;
	using Configuration;
	using System.EnterpriseServices.Internal;

	using TypeMock;
	using TypeMock.Deploy;

	/// <summary>
	/// Summary description for SideBySideDeploy.
	/// </summary>
	public class SideBySideDeploy
	{
		static readonly String [] RequiredFiles =   {
														"TypeMock.dll", 
														//otherwise TypeMock.dll fails because it can't access configuration database
														"Configuration.dll", 
														"namespaces.dat", 
														"typemockconfig.xml", 
														"TypeMock.Configuration.exe", 
														"Typemock.ArrangeActAssert.dll", 
														"Typemock.Isolator.VisualBasic.dll"			
													};

		static readonly String [] IsolatorNativeFilesX86 =   {
														"X86\\MockWeaver.dll", 
														"X86\\ProfileLinker.dll"
													};


		static readonly String [] IsolatorNativeFilesX64 =   {
														"X64\\MockWeaver.dll", 
														"X64\\ProfileLinker.dll"
													};

		internal static string Deploy(out string versionNumber )
		{
			RegistryKey key = null;

			try
			{
				key = Utils.CreateTypemockKey();

				string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

				Utils.VerifyFilesExist ( directory ) ;
				VerifyNativeFilesExist( directory ) ;

				Publish publisher = new Publish();
				// This must run before WriteSettingsToRegistry, because that call overwrites
				// InstallDir, the value used here to find the old DLLs.
				RemoveOldTypemockDllsFromGAC(key, publisher);
                
				string typemockDllPath = Path.Combine( directory, "TypeMock.dll" );
				string configurationDllPath = Path.Combine( directory, "Configuration.dll" );
           
				publisher.GacInstall(typemockDllPath);
				publisher.GacInstall(configurationDllPath);
				
				versionNumber = Utils.WriteSettingsToRegistry(key, directory);

				if (!Utils.RegisterIsolatorProfilerDlls(directory))
					throw new DeployException("*** Typemock Isolator Cannot be deployed, its profiler could not be registered");
 
			}
			finally
			{
				if (key != null) key.Close();
			}

			return string.Empty;
		}


		/// <summary>
		/// The x86 native DLLs are required on every machine; the x64 copies are required only
		/// where the Wow6432Node key exists.
		/// </summary>
		static void VerifyNativeFilesExist(string directory)
		{
			foreach (string fileName in IsolatorNativeFilesX86)
			{
				Utils.ValidateFileExists(Path.Combine(directory, fileName));
			}
			
			if ( Utils.Is64BitMachine())
			{
				foreach (string fileName in IsolatorNativeFilesX64)
				{
					Utils.ValidateFileExists(Path.Combine(directory, fileName));
				}
			}
		}

		static void RemoveOldTypemockDllsFromGAC(RegistryKey key, Publish publisher)
		{
			// A null default means no earlier install is recorded, so nothing is removed;
			// otherwise each DLL is removed from the GAC only if its file still exists in the old
			// folder.
			object oldInstallDir = RegistryAccess.GetValue( key, "InstallDir", null);

			if (oldInstallDir != null)
			{
				string oldTypemockDll = Path.Combine( oldInstallDir.ToString(), "TypeMock.dll" );
				string oldConfigDll = Path.Combine( oldInstallDir.ToString(), "Configuration.dll" );

				if ( File.Exists ( oldTypemockDll ) )
				{
					publisher.GacRemove( oldTypemockDll );
				}

				if ( File.Exists ( oldConfigDll ) )
				{
					publisher.GacRemove( oldConfigDll );
				}

			}
 
		}
	}
}
