// Stand-in for System.EnterpriseServices.Internal.Publish, whose GAC methods throw
// NotImplementedException under Mono. Hands on to Mono's gacutil; when the environment variable
// GAC_ROOT is set, gacutil works on that private GAC instead of the machine's.
using System;
using System.Diagnostics;
using System.Reflection;

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        public void GacInstall(string AssemblyPath)
        {
            Gacutil("-i \"" + AssemblyPath + "\"");
        }

        public void GacRemove(string AssemblyPath)
        {
            Gacutil("-u \"" + AssemblyName.GetAssemblyName(AssemblyPath).FullName + "\"");
        }

        static void Gacutil(string arguments)
        {
            string root = Environment.GetEnvironmentVariable("GAC_ROOT");
            if (!string.IsNullOrEmpty(root))
                arguments += " -root \"" + root + "\"";
            ProcessStartInfo info = new ProcessStartInfo("gacutil", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process gacutil = Process.Start(info))
            {
                string output = gacutil.StandardOutput.ReadToEnd();
                gacutil.WaitForExit();
                if (gacutil.ExitCode != 0)
                    throw new InvalidOperationException("gacutil " + arguments + " failed: " + output);
            }
        }
    }
}
