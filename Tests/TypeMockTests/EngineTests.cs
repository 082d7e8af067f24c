/*
 * Drives the command-line register, start and stop jobs and checks the registry values,
 * environment variables, deploy folders and logged messages they leave. Every test inherits
 * MachineState, so the product key, class keys, variables and private GAC are saved before each
 * test and restored after it. Several tests call Register and then Stop to check deploy and
 * undeploy as a pair, and some reach an internal engine type through reflection.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock.CLI.Common;

namespace TypeMockTests
{
    [TestClass]
    public class EngineTests : MachineState
    {
        static TypeMockRegister Register(string license, string company, bool autoDeploy)
        {
            return new TypeMockRegister { License = license, Company = company, AutoDeploy = autoDeploy };
        }

        [TestMethod]
        public void Register_MadeUpLicenceWithAutoDeploy_DeploysButLeavesLicenceUnwritten()
        {
            // Deleting the product key first lets the asserts show what this one deploy wrote,
            // with no leftovers.
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);

            Assert.IsTrue(Register("ABCD-EFGH-IJKL-MNOP-QRST", "Made Up", true).Execute());

            // The licence is not accepted, yet Execute still returns true: the deploy goes ahead
            // without writing licence or company.
            Assert.IsNull(GetValue("License"));
            Assert.IsNull(GetValue("Company"));
            // InstallDir is the output folder with a backslash appended.
            Assert.AreEqual(Output + "\\", GetValue("InstallDir"));
            // The engine's version string uses commas, while the registry value uses dots.
            Assert.AreEqual(TypeMock.MockManager.Version.Replace(',', '.'), GetValue("CurrentVersion"));
            Assert.AreEqual(Path.Combine(Output, "TypeMock.dll"), GetValue("AutoDeployedTypeMock"));
            Assert.AreEqual(Path.Combine(Output, "TypeMock.Interceptors.dll"), GetValue("AutoDeployedInterceptors"));
            // The deploy puts folders under the private GAC root set by MachineState.
            Assert.IsTrue(Directory.Exists(Path.Combine(Gac, "mono/gac/TypeMock")));
            Assert.IsTrue(Directory.Exists(Path.Combine(Gac, "mono/gac/TypeMock.Interceptors")));
        }

        [TestMethod]
        public void Register_DashForLicenceAndCompany_ClearsBoth()
        {
            SetValues(Registry.LocalMachine, ProductKey, "License", "OLD", "Company", "Old Company");

            // A dash for either field clears the stored value to an empty string instead of
            // deleting it.
            Assert.IsTrue(Register("-", "-", false).Execute());

            Assert.AreEqual("", GetValue("License"));
            Assert.AreEqual("", GetValue("Company"));
        }

        [TestMethod]
        public void Register_AutoDeployWithAMissingFile_FailsNamingTheFile()
        {
            string exclude = Path.Combine(Output, "exclude.dat");
            // The file is moved aside and put back in finally, so a failed assert cannot leave the
            // output folder short of it.
            File.Move(exclude, exclude + ".away");
            try
            {
                Assert.IsFalse(Register("-", "x", true).Execute());
            }
            finally
            {
                File.Move(exclude + ".away", exclude);
            }
            StringAssert.Contains(Logged[0], "following file is required: " + exclude);
            // A failed deploy records no deployed assembly path.
            Assert.IsNull(GetValue("AutoDeployedTypeMock"));
        }

        [TestMethod]
        public void Stop_UndeployWithNoEarlierInstall_CleansUp()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            Register("-", "x", true).Execute();

            Assert.IsTrue(new TypeMockStop { Undeploy = true }.Execute());

            // Undeploy turns profiling off with "0".
            Assert.AreEqual("0", Environment.GetEnvironmentVariable("Cor_Enable_Profiling"));
            CollectionAssert.Contains(Logged, "Typemock Isolator UnDeployed ");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
            {
                // An undeploy with no earlier install leaves the product key with no values at
                // all.
                Assert.AreEqual(0, key.GetValueNames().Length);
            }
            Assert.AreEqual(0, Directory.GetFiles(Gac, "*.dll", SearchOption.AllDirectories).Length);

            // A deploy whose backups are gone, as an earlier version's undeploy left it, is cleaned up too.
            Register("-", "x", true).Execute();
            // Opening writable is needed to delete the backup values.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey, true))
            {
                key.DeleteValue("InstallDirBak");
                key.DeleteValue("CurrentVersionBak");
            }
            Assert.IsTrue(new TypeMockStop { Undeploy = true }.Execute());
            Assert.IsNull(GetValue("AutoDeployedTypeMock"));
        }

        [TestMethod]
        public void Stop_UndeployOverAnEarlierInstall_RestoresIt()
        {
            // A unique temp folder stands for an install that existed before the deploy; it is
            // deleted in finally.
            string earlier = Path.Combine(Path.GetTempPath(), "earlier-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(earlier);
            File.Copy(Path.Combine(Output, "TypeMock.dll"), Path.Combine(earlier, "TypeMock.dll"));
            File.Copy(Path.Combine(Output, "TypeMock.Interceptors.dll"), Path.Combine(earlier, "TypeMock.Interceptors.dll"));
            Directory.CreateDirectory(Path.Combine(earlier, "x86"));
            foreach (string profiler in new[] { "ProfileLinker.dll", "MockWeaver.dll" })
                File.Copy(Path.Combine(Output, profiler), Path.Combine(earlier, "x86", profiler));
            // The earlier install is recorded only through InstallDir and CurrentVersion; the
            // deploys must back these up.
            SetValues(Registry.LocalMachine, ProductKey, "InstallDir", earlier + "\\", "CurrentVersion", "4.0.0.1");
            try
            {
                // Deployed twice, as on each build, with no undeploy between.
                Register("-", "x", true).Execute();
                Register("-", "x", true).Execute();

                new TypeMockStop { Undeploy = true }.Execute();

                CollectionAssert.Contains(Logged, "Typemock Isolator UnDeployed ");
                // The values back after undeploy are the earlier install's, not those of the first
                // deploy, so the second deploy did not overwrite the backup.
                Assert.AreEqual(earlier + "\\", GetValue("InstallDir"));
                Assert.AreEqual("4.0.0.1", GetValue("CurrentVersion"));
                Assert.IsNull(GetValue("InstallDirBak"));
                Assert.IsNull(GetValue("AutoDeployedTypeMock"));
            }
            finally
            {
                Directory.Delete(earlier, true);
            }
        }

        [TestMethod]
        public void Core_NoVersionRegisteredAndAutoRegistration_ReadAndWriteNoRegistry()
        {
            // The type is not reachable at compile time, so it is found by name and its members
            // are invoked through reflection.
            Type core = typeof(TypeMockRegister).Assembly.GetType("TypeMock.Core");
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            // With InstallDir set but no CurrentVersion, nothing counts as the same version being
            // reinstalled.
            SetValues(Registry.LocalMachine, ProductKey, "InstallDir", Output);

            // The method is static, so Invoke gets a null target and no arguments.
            Assert.IsFalse((bool)core.GetMethod("IsReinstallingSameVersion").Invoke(null, null));

            Environment.SetEnvironmentVariable("TMOCK_NO_REGISTRY", "1");
            // With the no-registry variable set, the setting goes to an environment variable and
            // the product key gets no value for it.
            core.GetProperty("ShowLicensePopUp").SetValue(Activator.CreateInstance(core), false);
            Assert.AreEqual("Disable", Environment.GetEnvironmentVariable("EnableLicensePopUp"));
            Assert.IsNull(GetValue("EnableLicensePopUp"));
        }

        [TestMethod]
        public void Stop_UndeployWhenNotAutoDeployed_LogsTheError()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);

            // Undeploy with nothing auto-deployed still returns true; the problem is only logged.
            Assert.IsTrue(new TypeMockStop { Undeploy = true }.Execute());

            StringAssert.Contains(Logged[0], "Typemock Isolator was not deployed using Auto Deploy");
        }

        [TestMethod]
        public void Start_SetsProfilingVariablesAndMapsTheTarget()
        {
            var start = new TypeMockStart { Target = "3.5" };

            Assert.IsTrue(start.Execute());

            Assert.AreEqual("0x1", Environment.GetEnvironmentVariable("Cor_Enable_Profiling"));
            Assert.AreEqual("{B146457E-9AED-4624-B1E5-968D274416EC}", Environment.GetEnvironmentVariable("COR_PROFILER"));
            // Target "3.5" becomes "v3.5", while "net-2.0" becomes the full "v2.0.50727".
            Assert.AreEqual("v3.5", Environment.GetEnvironmentVariable("COMPLUS_Version"));
            Assert.AreEqual("1", Environment.GetEnvironmentVariable("TMOCK_BUILD"));
            new TypeMockStart { Target = "net-2.0" }.Execute();
            Assert.AreEqual("v2.0.50727", Environment.GetEnvironmentVariable("COMPLUS_Version"));
            new TypeMockStart().Execute();
            // The assert only shows the value is still "v2.0.50727" after a start with no target.
            Assert.AreEqual("v2.0.50727", Environment.GetEnvironmentVariable("COMPLUS_Version"));
        }

        [TestMethod]
        public void Start_OneDotXTarget_IsRefused()
        {
            // The build variable is cleared first so its still being null shows a refused target
            // stops the job before it sets anything.
            Environment.SetEnvironmentVariable("TMOCK_BUILD", null);

            Assert.IsFalse(new TypeMockStart { Target = "1.1" }.Execute());
            Assert.IsFalse(new TypeMockStart { Target = "net-1.0" }.Execute());

            Assert.IsNull(Environment.GetEnvironmentVariable("TMOCK_BUILD"));
        }

        [TestMethod]
        public void Start_BadLevelAndMissingFolder_FallBackToLevelOneAndTheEngineFolder()
        {
            // The engine server's default value points into the output folder, which the fallback
            // log path is taken from.
            SetValues(Registry.ClassesRoot, EngineServerKey, "", Path.Combine(Output, "MockWeaver.dll"));

            // Level 12 is rejected and the folder does not exist; both are logged and the job
            // still succeeds.
            Assert.IsTrue(new TypeMockStart { LogLevel = "12", LogPath = "/no/such/folder" }.Execute());

            Assert.AreEqual("1", Environment.GetEnvironmentVariable("TMOCK_VERBOSE"));
            // The fallback folder compares equal to Output without its trailing slash.
            Assert.AreEqual(Output.TrimEnd('/'), Environment.GetEnvironmentVariable("TMOCK_LOGPATH"));
            StringAssert.Contains(Logged[0], "Bad LogVerbose value: 12");
            StringAssert.Contains(Logged[1], "does not exists, Changing to default directory");
        }

        [TestMethod]
        public void Start_PathWithoutLevel_LogsAtLevelOne()
        {
            Assert.IsTrue(new TypeMockStart { LogPath = Output }.Execute());

            // A log path given with no level turns on logging at level 1.
            Assert.AreEqual("1", Environment.GetEnvironmentVariable("TMOCK_VERBOSE"));
            Assert.AreEqual(Output, Environment.GetEnvironmentVariable("TMOCK_LOGPATH"));
        }

        [TestMethod]
        public void Start_LinkToAnUnknownProfiler_FailsListingTheRecognizedOnes()
        {
            // With no name/value pairs SetValues only creates the key, which is enough to make
            // that profiler count as registered.
            SetValues(Registry.ClassesRoot, PartCoverKey);

            Assert.IsFalse(new TypeMockStart { Link = "NoSuchCover" }.Execute());

            StringAssert.Contains(Logged[0], "Profiler: NoSuchCover is not recognized");
            StringAssert.Contains(Logged[0], "Recognized Profilers:\n     PartCover\n");
            // A profiler from the config file whose class ID is not registered is left out of the
            // list.
            Assert.IsFalse(Logged[0].Contains("NCover"));
        }

        [TestMethod]
        public void Start_LinkToAnInstalledProfiler_SelectsAndEnablesIt()
        {
            SetValues(Registry.ClassesRoot, PartCoverKey);

            Assert.IsTrue(new TypeMockStart { Link = "PartCover" }.Execute());

            Assert.AreEqual("PartCover", GetValue("LinkedProfiler"));
            // Linking writes the chosen name and sets the link switch to DWORD 1.
            Assert.AreEqual(1, GetValue("LinkEnabled"));
            // "none" is accepted and turns the link switch off instead of selecting a profiler.
            Assert.IsTrue(new TypeMockStart { Link = "none" }.Execute());
            Assert.AreEqual(0, GetValue("LinkEnabled"));
        }
    }
}
