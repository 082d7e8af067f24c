/*
 * Installs the Isolator assemblies and native profiler DLLs found next to the running assembly,
 * and later undoes that install. Deploy checks the required files and backs up the earlier
 * InstallDir and CurrentVersion only once. It then replaces any earlier auto-deployed assemblies
 * in the GAC, writes the new settings, records the installed paths as registry values and calls
 * DllRegisterServer on both native DLLs. The public Unpublish reads those recorded paths and picks
 * one of three outcomes: a "not auto-deployed" message, a full cleanup when no backup exists, or a
 * revert that restores the backed-up directory and version and re-registers from there. All state
 * lives in the key from Utils.CreateTypemockKey, which each entry point opens and closes itself.
 */
using System;
using System.IO;
using System.Reflection;
using System.EnterpriseServices.Internal;
using System.EnterpriseServices;
using Microsoft.Win32;
using Configuration;
using System.Runtime.InteropServices;


namespace TypeMock.Deploy
{

	internal class AutoDeployTypeMock
	{
		private const string TYPEMOCK_DLL = "TypeMock.dll";
		private const string TYPEMOCK_INTERCEPTORS_DLL = "TypeMock.Interceptors.dll";
		private const string INSTALL_DIRECTORY_BACKUP_VALUE_NAME = "InstallDirBak";
		private const string CURRENT_VERSION_BACKUP_VALUE_NAME = "CurrentVersionBak";
		/// <summary>
		/// Deploy checks that both native DLLs exist beside this assembly before any registry or
		/// GAC change is made.
		/// </summary>
		private static readonly string[] AutoDeployFiles = new string[] { "MockWeaver.dll", "ProfileLinker.dll" };

		
		[DllImport("MockWeaver.dll", EntryPoint="DllRegisterServer", SetLastError=true)]
		static extern int MockWeaver_DllRegisterServer();

		[DllImport("MockWeaver.dll", EntryPoint="DllUnregisterServer", SetLastError=true)]
		static extern int MockWeaver_DllUnregisterServer();

		[DllImport("ProfileLinker.dll", EntryPoint="DllRegisterServer", SetLastError=true)]
		static extern int ProfileLinker_DllRegisterServer();

		[DllImport("ProfileLinker.dll", EntryPoint="DllUnregisterServer", SetLastError=true)]
		static extern int ProfileLinker_DllUnregisterServer();


		/// <summary>
		/// Returns the dotted version written by WriteSettingsToRegistry. A missing file or a
		/// failed profiler registration throws DeployException, and the finally block still closes
		/// the key.
		/// </summary>
		internal static string Deploy ()
		{
			RegistryKey autoDeployedKey = null;
			string version;
			try 
			{
				autoDeployedKey = Utils.CreateTypemockKey(); 
				
				string sourceDirectory = Path.GetDirectoryName (
					Assembly.GetExecutingAssembly().Location);
				
				Utils.VerifyFilesExist (sourceDirectory);
				foreach (string file in AutoDeployFiles)
				{
					Utils.ValidateFileExists (Path.Combine(sourceDirectory, file)); 
				}
				
				// Previous InstallDir and CurrentVersion must be saved before
				// WriteSettingsToRegistry overwrites them; a repeated deploy keeps the first copy.
				if (WasNotAutoDeployed (autoDeployedKey)) BackupOldValues (autoDeployedKey); 
				Publish publisher = new Publish();
				string typeMock = Path.Combine (sourceDirectory, TYPEMOCK_DLL);
				// The returned message is ignored here, so a first deploy, where no path is
				// recorded yet, goes on with the GAC install.
				Unpublish (autoDeployedKey, publisher, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY); 
				publisher.GacInstall (typeMock);			

				string interceptors = Path.Combine (sourceDirectory, TYPEMOCK_INTERCEPTORS_DLL);
				Unpublish (autoDeployedKey, publisher, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY);
				publisher.GacInstall (interceptors);

				version = Utils.WriteSettingsToRegistry (autoDeployedKey, sourceDirectory);

				// These two values are what WasNotAutoDeployed and the private Unpublish read, so
				// from here on the machine counts as auto-deployed.
				RegistryAccess.SetNamedValue (autoDeployedKey, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY, typeMock); 
				RegistryAccess.SetNamedValue (autoDeployedKey, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY, interceptors); 
				
				// These entry points resolve to the DLLs next to this assembly; an error HRESULT
				// from either fails the deploy.
				if (MockWeaver_DllRegisterServer() < 0 | ProfileLinker_DllRegisterServer() < 0)
					throw new DeployException("*** Typemock Isolator Cannot be deployed, its profiler could not be registered");
			}
			finally
			{
				if (autoDeployedKey != null)
				{
					autoDeployedKey.Close(); 
				}
			}

			return version;

		}

		/// <summary>
		/// A value that is missing is copied as an empty string, and NoPreviousInstallation later
		/// treats that as no earlier install.
		/// </summary>
		private static void BackupOldValues(RegistryKey key)
		{
			object installDir = RegistryAccess.GetValue(key, 
				Utils.ISOLATOR_INSTALLDIR_REGKEY, string.Empty); 
			RegistryAccess.SetNamedValue (key, INSTALL_DIRECTORY_BACKUP_VALUE_NAME, installDir);  
			object currentVersion = RegistryAccess.GetValue (key, 
				Utils.ISOLATOR_CURRENTVERSION_REGKEY, string.Empty);
			RegistryAccess.SetNamedValue (key, CURRENT_VERSION_BACKUP_VALUE_NAME, currentVersion); 
		}


		/// <summary>
		/// Returns an empty string on success, or otherwise a message describing what failed.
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
				else if (NoPreviousInstallation(key))
				{
					return CleanUp (key);
				}
				else
				{
					return RevertToPreviousInstallation(key); 
				}

			}
			finally
			{
				key.Close(); 
			}

		}

		/// <summary>
		/// Each step runs only if the one before returned an empty string, so the first failure
		/// message is returned and the remaining steps are skipped.
		/// </summary>
		private static string RevertToPreviousInstallation(RegistryKey key)
		{

			
			Publish publisher = new Publish();
			string result = Unpublish (key, publisher, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY); 
			if (result.Length != 0)
			{
				return result;
			}

			result = Unpublish (key, publisher, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY); 
			if (result.Length != 0)
			{
				return result; 
			}

			result = UnregisterNativeDLLs(); 
			if (result.Length != 0)
			{
				return result; 
			}

			string installDir = key.GetValue (INSTALL_DIRECTORY_BACKUP_VALUE_NAME, string.Empty).ToString();

			// The registry is restored before the profiler DLLs and assemblies are registered
			// again from the backed-up directory.
			RestoreIsolatorRegistry (key, installDir);

			bool registered = Utils.RegisterIsolatorProfilerDlls (installDir);

			publisher.GacInstall (Path.Combine(installDir, TYPEMOCK_DLL));
			publisher.GacInstall (Path.Combine(installDir, TYPEMOCK_INTERCEPTORS_DLL));
			// Only the profiler registration decides the result; the two GacInstall calls report
			// no status here.
			return registered ? string.Empty : "Could not register the profiler DLLs in " + installDir; 
		}

		/// <summary>
		/// DeleteValue without a second argument throws if the value is missing; this is reached
		/// only after NoPreviousInstallation found both backups non-empty.
		/// </summary>
		private static void RestoreIsolatorRegistry(RegistryKey key, string installDir)
		{
			key.SetValue (Utils.ISOLATOR_INSTALLDIR_REGKEY, installDir); 
			key.SetValue (Utils.ISOLATOR_CURRENTVERSION_REGKEY, key.GetValue (CURRENT_VERSION_BACKUP_VALUE_NAME)); 
			key.DeleteValue (INSTALL_DIRECTORY_BACKUP_VALUE_NAME);
			key.DeleteValue (CURRENT_VERSION_BACKUP_VALUE_NAME);
		}

		/// <summary>
		/// After both GAC removals and the native unregistration succeed, every value on the key is
		/// deleted, including InstallDir, CurrentVersion and the backups.
		/// </summary>
		private static string CleanUp(RegistryKey key)
		{

			Publish publisher = new Publish(); 
			string result = Unpublish (key, publisher, Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY); 
			if (result.Length != 0)
			{
				return result; 
			}

			result = Unpublish (key, publisher, Utils.ISOLATOR_AUTODEPLOYED_INTERCEPTORS_REGKEY); 
			if (result.Length != 0)
			{
				return result; 
			}
			result = UnregisterNativeDLLs(); 
			if (result.Length != 0)
			{
				return result; 
			}

			foreach (string name in key.GetValueNames())
			{
				key.DeleteValue (name); 
			}
			return string.Empty;
		}

		/// <summary>
		/// A negative HRESULT and an exception both count as failure. MockWeaver is tried first,
		/// and if it fails ProfileLinker is not tried.
		/// </summary>
		private static string UnregisterNativeDLLs()
		{
			
			try
			{
				if (MockWeaver_DllUnregisterServer() < 0) return "Could not unregister MockWeaver\n";
			}
			catch (Exception e)
			{
				return "Could not unregister MockWeaver " + e.Message + "\n";
			}
			try
			{
				if (ProfileLinker_DllUnregisterServer() < 0) return "Could not unregister ProfileLinker";
			}
			catch (Exception e)
			{
				return "Could not unregister ProfileLinker " + e.Message;
			}
			return string.Empty;
		}
		/// <summary>
		/// Only the recorded TypeMock.dll path is checked; the interceptors value is ignored.
		/// </summary>
		private static bool WasNotAutoDeployed(RegistryKey key)
		{
			object value = key.GetValue (Utils.ISOLATOR_AUTODEPLOYED_TYPEMOCK_REGKEY); 
			return value == null; 
		}

		private static bool NoPreviousInstallation(RegistryKey key)
		{
			// Deploy writes both backups, empty when nothing was installed, so a missing or empty
			// backup means no earlier install.
			string oldInstallDir = key.GetValue (INSTALL_DIRECTORY_BACKUP_VALUE_NAME, string.Empty).ToString (); 
			string oldCurrentVersion = key.GetValue (CURRENT_VERSION_BACKUP_VALUE_NAME, string.Empty).ToString();  
			if (oldInstallDir == string.Empty || oldCurrentVersion == string.Empty)
			{
				return true; 
			}
			return false;
		}

		/// <summary>
		/// Removes the assembly recorded under valueName from the GAC. A GacRemove failure is
		/// returned as a message, but the value is deleted anyway. A missing value also returns a
		/// message, so CleanUp stops even if TypeMock.dll was already removed and only the
		/// interceptors entry was missing.
		/// </summary>
		private static string Unpublish(RegistryKey key, 
										Publish publisher,
										string valueName)
		{
			string result = String.Empty;
			object installed = RegistryAccess.GetValue (key, valueName);
			if (installed != null)
			{
				try
				{
					string file = installed.ToString(); 
					publisher.GacRemove (file);
				}
				catch (Exception e)
				{
					result += e.Message + "\n";
				}
				// Deletes the value, so the machine no longer reads as auto-deployed.
				key.DeleteValue (valueName, false);
			}
			else
			{
				result = "Typemock Isolator was not deployed using Auto Deploy";
			}
			return result;
		}
	}
}
