/*
 * Runs the build-tool start, register and stop actions with StepContext objects built from
 * "Name=value" strings and checks the variables, registry values and per-step log they leave.
 * MachineState saves and restores the machine state around each test.
 */
using System;
using FinalBuilderHost;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock.FinalBuilderActions;

namespace TypeMockTests
{
    [TestClass]
    public class FinalBuilderActionTests : MachineState
    {
        [TestMethod]
        public void StartAction_SetsTheVariablesAndFailsOnAOneDotXTarget()
        {
            var context = new StepContext("Target=2.0", "LogLevel=4", "LogPath=" + Output);

            Assert.IsTrue(new StartTypeMockAction().OnExecute(context));

            Assert.AreEqual("0x1", Environment.GetEnvironmentVariable("Cor_Enable_Profiling"));
            Assert.AreEqual("v2.0.50727", Environment.GetEnvironmentVariable("COMPLUS_Version"));
            Assert.AreEqual("4", Environment.GetEnvironmentVariable("TMOCK_VERBOSE"));
            Assert.AreEqual(Output, Environment.GetEnvironmentVariable("TMOCK_LOGPATH"));
            // A refused target makes OnExecute return false rather than throw.
            Assert.IsFalse(new StartTypeMockAction().OnExecute(new StepContext("Target=1.1")));
        }

        [TestMethod]
        public void RegisterAction_LogsTheDeployAndLeavesARefusedLicenceUnwritten()
        {
            var context = new StepContext("LicenseKey=ABCD-EFGH-IJKL-MNOP-QRST", "Company=Acme", "AutoDeploy=true");

            Assert.IsTrue(new RegisterTypeMockAction().OnExecute(context));

            // Log lines are stored as importance, a colon, then the message text.
            CollectionAssert.Contains(context.Log, "High:Typemock Isolator Auto Deployed, version 5.3.0.0");
            // As with the command-line job, the refused licence is not written even though the
            // action succeeds.
            Assert.IsNull(GetValue("License"));
            Assert.IsNull(GetValue("Company"));
        }

        [TestMethod]
        public void StopAction_TurnsProfilingOff()
        {
            Environment.SetEnvironmentVariable("Cor_Enable_Profiling", "0x1");

            Assert.IsTrue(new StopTypeMockAction().OnExecute(new StepContext()));

            Assert.AreEqual("0", Environment.GetEnvironmentVariable("Cor_Enable_Profiling"));
        }

        [TestMethod]
        public void LogListener_SendsEachMessageOnceToTheStepNowRunning()
        {
            var first = new StepContext("LogPath=" + Output);
            var second = new StepContext("LogPath=" + Output);

            new StartTypeMockAction().OnExecute(first);
            new StartTypeMockAction().OnExecute(second);

            // Each context holds only the one logging message from its own step, so the first
            // step's listener gets nothing during the second step.
            CollectionAssert.AreEqual(new[] { "Normal:Typemock Isolator Logging to: " + Output }, first.Log);
            CollectionAssert.AreEqual(new[] { "Normal:Typemock Isolator Logging to: " + Output }, second.Log);
        }
    }
}
