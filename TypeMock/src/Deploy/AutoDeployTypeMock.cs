/*
 * Deploys the Isolator from the running assembly's folder and later undoes that deploy. Deploy
 * checks the required files and, on the first auto-deploy only, backs up the recorded install
 * folder and version. It then swaps TypeMock.dll and TypeMock.Interceptors.dll in the GAC, records
 * their paths under the AutoDeployed values, and registers the native profiler DLLs through
 * P/Invoke. Unpublish uses those AutoDeployed values as its marker: it removes the DLLs from the
 * GAC, unregisters the native DLLs, then restores the backed-up install or deletes every value
 * under the key. The public entry points open one Typemock registry key and pass it to the
 * helpers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using Configuration;
using Microsoft.Win32;
using System.EnterpriseServices.Internal;

namespace TypeMock.Deploy
{
	/// <summary>
	/// Summary description for AutoDeployTypemock.
	/// </summary>
	internal class AutoDeployTypeMock
	{
	    #region P/Invoke stuff
		/// <summary>
		/// Each native entry point returns an HRESULT, and callers treat a negative value as
		/// failure.
		/// </summary>
		[ DllImport ( "MockWeaver.dll", SetLastError=true, EntryPoint="DllRegisterServer" ) ]
		private static extern int
			MockWeaver_DllRegisterServer ();
 
		[ DllImport ( "MockWeaver.dll", SetLastError=true, EntryPoint="DllUnregisterServer" ) ]
		private static extern int
			MockWeaver_DllUnregisterServer ();

		[ DllImport ( "ProfileLinker.dll", SetLastError=true, EntryPoint="DllRegisterServer" ) ]
		private static extern int   
			ProfileLinker_DllRegisterServer ();

		[ DllImport ( "ProfileLinker.dll", SetLastError=true, EntryPoint="DllUnregisterServer" ) ]
		private static extern int   
			ProfileLinker_DllUnregisterServer ();
	    #endregion // P/Invoke stuff
		
		private const String TYPEMOCK_DLL 				 = "TypeMock.dll";
		private const String TYPEMOCK_INTERCEPTORS_DLL   = "TypeMock.Interceptors.dll";
		/// <summary>
		/// The backup values hold the install folder and version seen before the first auto-deploy;
		/// NoPreviousInstallation and RestoreIsolatorRegistry read them back.
		/// </summary>
		private const String INSTALL_DIRECTORY_BACKUP_VALUE_NAME = "InstallDirBak";
		private const String CURRENT_VERSION_BACKUP_VALUE_NAME	 = "CurrentVersionBak";

		//NOTE: configuration.dll, typemock.dll and typemock.interceptors.dll already exist in the Utils "RequiredFiles" array
		private static readonly String [] AutoDeployFiles =  
                                                      {
													  "MockWeaver.dll", 
													  "ProfileLinker.dll"
												  };
		/// <summary>
		/// Returns the version written to the registry. It throws DeployException on a missing file
		/// or a failed profiler registration, and the key is closed either way.
		/// </summary>
		internal static string Deploy()
		{
			RegistryKey key = null; 
			string version = null;
			try 
			{
				key = Utils.CreateTypemockKey();
  
				string directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

				Utils.VerifyFilesExist(directory);

				foreach (string fileName in AutoDeployFiles)
				{
					Utils.ValidateFileExists(System.IO.Path.Combine(directory, fileName));
				}

				// The previous install folder and version are copied before
				// WriteSettingsToRegistry overwrites them, so a later uninstall can restore them; a
				// repeated deploy keeps the copy of the install from before the first one.
				if (WasNotAutoDeployed(key)) BackupOldValues(key);
 
				Publish publisher = new Publish();
                
			    String pathToDll = System.IO.Path.Combine(directory, TYPEMOCK_DLL);
				// Any TypeMock.dll left by an earlier auto-deploy is removed from the GAC first;
				// on a first deploy the value is absent and the returned message is ignored.
				Unpublish(key, publisher, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY);
           
				publisher.GacInstall(pathToDll);

				String pathToInterceptorsDll = System.IO.Path.Combine(directory, TYPEMOCK_INTERCEPTORS_DLL);
				Unpublish(key, publisher, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY);

				publisher.GacInstall(pathToInterceptorsDll);

				
				// The paths are saved only after both GAC installs succeed, so a missing file or a
				// failed GAC install leaves no auto-deploy marker behind.
				version = Utils.WriteSettingsToRegistry(key, directory);
                
				// save these settings for unpublish
				RegistryAccess.SetNamedValue(key, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY, pathToDll);
                RegistryAccess.SetNamedValue(key, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY, pathToInterceptorsDll);
				

				
				// Both are registered; a failed registration (an error HRESULT) fails the deploy.
				if (MockWeaver_DllRegisterServer() < 0 | ProfileLinker_DllRegisterServer() < 0)
					throw new DeployException("*** Typemock Isolator Cannot be deployed, its profiler could not be registered");

			}
			finally
			{
				if (key != null) key.Close();
			}

			return version;
		}

		/// <summary>
		/// An absent InstallDir or CurrentVersion is saved as an empty string, which
		/// NoPreviousInstallation later reads as no previous installation.
		/// </summary>
		static void BackupOldValues(RegistryKey key)
		{
  
			object currentInstallDir = RegistryAccess.GetValue(key, Utils.ISOLATOR_INSTALLDIR_REGKEY, string.Empty);
			RegistryAccess.SetNamedValue(key, INSTALL_DIRECTORY_BACKUP_VALUE_NAME, currentInstallDir);

			object currentVersion = RegistryAccess.GetValue(key, Utils.ISOLATOR_CURRENTVERSION_REGKEY, string.Empty);
			RegistryAccess.SetNamedValue(key, CURRENT_VERSION_BACKUP_VALUE_NAME, currentVersion);

		}

		/// <summary>
		/// Returns an empty string on success, or a message saying why the undeploy stopped.
		/// Without the AutoDeployedTypeMock marker nothing is changed; with it, the backup values
		/// choose between restoring the earlier install and wiping the key.
		/// </summary>
		internal static string Unpublish()
		{
			RegistryKey key = Utils.CreateTypemockKey();
			try
			{
				if (WasNotAutoDeployed(key))
				{
					return "Typemock Isolator was not deployed using Auto Deploy";
				}

				if (NoPreviousInstallation(key))
				{
					return CleanUp(key);
				}

				return RevertToPreviousInstallation(key);
			}
			finally
			{
				key.Close();
			}
		}	

		/// <summary>
		/// the name that suggests the deployment of new dlls, is misleading, since this methods ALSO unregisters the Dlls and removes them from the gac 
		/// </summary>
		static string RevertToPreviousInstallation(RegistryKey key)
		{
			Publish publisher = new Publish();
 
			// Each step stops at the first non-empty message; the steps after it are not run, so
			// the backup values stay in the key.
			string output = Unpublish(key, publisher, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY);
			if (output.Length > 0) return output;
 
			output = Unpublish(key, publisher, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY);
			if (output.Length > 0) return output;

            output = UnregisterNativeDLLs();
            if (output.Length > 0) return output;
			
			// NoPreviousInstallation has already shown that this backup is not empty.
			string installDir = key.GetValue(INSTALL_DIRECTORY_BACKUP_VALUE_NAME, string.Empty).ToString();

			RestoreIsolatorRegistry(key, installDir);
			
			// The profiler DLLs are registered before the GAC installs, and a failure is reported
			// only after both installs have been attempted.
			bool registered = Utils.RegisterIsolatorProfilerDlls(installDir);

			// publish the original dlls
			publisher.GacInstall(System.IO.Path.Combine(installDir, TYPEMOCK_DLL));
			publisher.GacInstall(System.IO.Path.Combine(installDir, TYPEMOCK_INTERCEPTORS_DLL));

			return registered ? string.Empty : "Could not register the profiler DLLs in " + installDir;
  
		}
 
		/// <summary>
		/// The backups are copied back and then deleted, so the key is left holding the earlier
		/// install folder and version with no backup values.
		/// </summary>
		static void RestoreIsolatorRegistry(RegistryKey key, string installDir)
		{
			key.SetValue(Utils.ISOLATOR_INSTALLDIR_REGKEY, installDir);
			key.SetValue(Utils.ISOLATOR_CURRENTVERSION_REGKEY, key.GetValue(CURRENT_VERSION_BACKUP_VALUE_NAME));

			key.DeleteValue(INSTALL_DIRECTORY_BACKUP_VALUE_NAME);
	        key.DeleteValue(CURRENT_VERSION_BACKUP_VALUE_NAME);

		}
  
		/// <summary>
		/// This runs when no earlier install was backed up: after GAC removal and unregistration,
		/// every value under the key is deleted, including InstallDir, CurrentVersion and any empty
		/// backups.
		/// </summary>
		static string CleanUp(RegistryKey key)
		{

			Publish publisher = new Publish();
 
			string output = Unpublish(key, publisher, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY);
			if (output.Length > 0) return output;

			output = Unpublish(key, publisher, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY);
			if (output.Length > 0) return output;
 
			output = UnregisterNativeDLLs();
			if (output.Length > 0) return output;

			foreach (string valueName in key.GetValueNames())
			{
				key.DeleteValue(valueName);
			}
    		
			return string.Empty;
  
		}

		/// <summary>
		/// The DLLs are tried in turn. A negative HRESULT or a thrown exception, such as a failed
		/// DLL load, yields a message, and ProfileLinker is not attempted after MockWeaver fails.
		/// </summary>
		static string UnregisterNativeDLLs()
		{
			try
			{
				if (MockWeaver_DllUnregisterServer() < 0) return "Could not unregister MockWeaver\n";

			}
			catch( Exception ex )
			{
				return "Could not unregister MockWeaver " + ex.Message + "\n";
			}


			try
			{
				if (ProfileLinker_DllUnregisterServer() < 0) return "Could not unregister ProfileLinker";

			}
			catch( Exception ex )
			{
				return "Could not unregister ProfileLinker " + ex.Message;
			}
            return string.Empty;
		}

		/// <summary>
		/// Only the TypeMock.dll path value serves as the deploy marker; the interceptors value is
		/// not checked.
		/// </summary>
		static bool WasNotAutoDeployed(RegistryKey key)
		{
			object autoDeployed = key.GetValue(Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY);
			return (autoDeployed == null);
		}

		static bool NoPreviousInstallation(RegistryKey key)
		{
			// A missing or empty backup is treated as no previous installation.
			string installDir = key.GetValue(INSTALL_DIRECTORY_BACKUP_VALUE_NAME, string.Empty).ToString();
			string version    = key.GetValue(CURRENT_VERSION_BACKUP_VALUE_NAME, string.Empty).ToString();

			return ((installDir == String.Empty) || version == String.Empty);
		}
  
		/// <summary>
		/// Removes from the GAC the assembly at the path stored under valueName and deletes that
		/// value even when the removal throws. It returns any exception messages, or the
		/// not-deployed message when the value is absent, and either result makes
		/// RevertToPreviousInstallation and CleanUp stop.
		/// </summary>
		static string Unpublish(RegistryKey key, Publish publisher, string valueName)
		{
			string output = string.Empty;
			object installLocation = RegistryAccess.GetValue(key, valueName);
   
			if (installLocation != null)
			{
   
				try
				{
					string fullpath = installLocation.ToString();
					publisher.GacRemove(fullpath);

				}
				catch( Exception ex )
				{
					output += ex.Message + "\n";
				}

				// The name is a value under key; false suppresses the error when it is already gone.
				key.DeleteValue(valueName, false);

			}
			else
			{
				output = "Typemock Isolator was not deployed using Auto Deploy";
			}
			return output;
		}
 
	}

}
