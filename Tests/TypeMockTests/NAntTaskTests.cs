/*
 * Runs the NAnt start and register tasks and checks the variables and registry values they leave;
 * unlike the other jobs, these report failure by throwing BuildException, whose message the tests
 * check. MachineState saves and restores the machine state around each test.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NAnt.Core;
using TypeMock.NAntBuild;

namespace TypeMockTests
{
    [TestClass]
    public class NAntTaskTests : MachineState
    {
        [TestMethod]
        public void StartTask_SetsTheVariablesThroughKernel32AndMapsTheTarget()
        {
            new TypeMockStartTask { Target = "3.0" }.Execute();

            Assert.AreEqual("0x1", Environment.GetEnvironmentVariable("Cor_Enable_Profiling"));
            Assert.AreEqual("{B146457E-9AED-4624-B1E5-968D274416EC}", Environment.GetEnvironmentVariable("COR_PROFILER"));
            Assert.AreEqual("1", Environment.GetEnvironmentVariable("TMOCK_BUILD"));
            // "3.0" maps to "v3.0" here, as "3.5" does for the command-line job.
            Assert.AreEqual("v3.0", Environment.GetEnvironmentVariable("COMPLUS_Version"));
        }

        [TestMethod]
        public void StartTask_OneDotOneTarget_ThrowsBuildException()
        {
            var e = Assert.ThrowsException<BuildException>(() => new TypeMockStartTask { Target = "1.1" }.Execute());

            // A refused target throws with this fixed message instead of returning false.
            Assert.AreEqual(".Net Version not supported.", e.Message);
        }

        [TestMethod]
        public void StartTask_UnknownLink_ThrowsAfterSettingTheVariables()
        {
            var e = Assert.ThrowsException<BuildException>(() => new TypeMockStartTask { Link = "NoSuchCover", LogPath = Output }.Execute());

            Assert.AreEqual("Error Starting Typemock Isolator.", e.Message);
            // The variables are already set when the unknown link makes the task throw, so a
            // failed start can leave them behind.
            Assert.AreEqual("1", Environment.GetEnvironmentVariable("TMOCK_BUILD"));
            Assert.AreEqual(Output, Environment.GetEnvironmentVariable("TMOCK_LOGPATH"));
        }

        [TestMethod]
        public void RegisterTask_RefusedLicence_WritesNothing()
        {
            new TypeMockRegisterTask { License = "ABCD-EFGH-IJKL-MNOP-QRST", Company = "Acme" }.Execute();

            // A refused licence leaves both values missing, not empty.
            Assert.IsNull(GetValue("License"));
            Assert.IsNull(GetValue("Company"));
        }

        [TestMethod]
        public void RegisterTask_AutoDeployTwice_KeepsTheEarlierInstallsBackup()
        {
            // Values from an earlier install, which the first deploy must back up.
            SetValues(Microsoft.Win32.Registry.LocalMachine, ProductKey, "InstallDir", "/earlier/", "CurrentVersion", "4.0.0.1");

            new TypeMockRegisterTask { License = "-", Company = "x", AutoDeploy = true }.Execute();
            new TypeMockRegisterTask { License = "-", Company = "x", AutoDeploy = true }.Execute();

            // After two deploys the backup still holds the earlier install, not what the first
            // deploy wrote.
            Assert.AreEqual("/earlier/", GetValue("InstallDirBak"));
            Assert.AreEqual("4.0.0.1", GetValue("CurrentVersionBak"));
        }

        [TestMethod]
        public void RegisterTask_AutoDeployWithAMissingFile_ThrowsNamingIt()
        {
            string namespaces = Path.Combine(Output, "namespaces.dat");
            // Moved aside and put back in finally, so the file is back even when the assert fails.
            File.Move(namespaces, namespaces + ".away");
            try
            {
                var e = Assert.ThrowsException<BuildException>(() => new TypeMockRegisterTask { License = "-", Company = "x", AutoDeploy = true }.Execute());

                StringAssert.Contains(e.Message, "following file is required: " + namespaces);
            }
            finally
            {
                File.Move(namespaces + ".away", namespaces);
            }
        }
    }
}
