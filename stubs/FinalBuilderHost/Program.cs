// Stand-in for FinalBuilder, the host that loads the custom actions; it is not rebuilt. It does
// its part of one step and no more: creates the named action and a context holding the given
// Name=Value properties, calls OnValidate then OnExecute, and prints each line the step sends to
// the log, the step's result and the profiling variables the build's next step would inherit.
using System;
using System.Collections.Generic;
using Interop.FB50CustomActionInterfaces;

namespace FinalBuilderHost
{
    public static class Program
    {
        static readonly string[] Variables = { "Cor_Enable_Profiling", "COR_PROFILER", "COMPLUS_Version", "TMOCK_BUILD", "TMOCK_VERBOSE", "TMOCK_LOGPATH" };

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: FinalBuilderHost ACTION [Name=Value ...]");
                return 2;
            }
            Type type = typeof(TypeMock.FinalBuilderActions.LogListener).Assembly.GetType("TypeMock.FinalBuilderActions." + args[0], true);
            IFBCustomAction action = (IFBCustomAction)Activator.CreateInstance(type);
            StepContext context = new StepContext(args);
            bool result = action.OnValidate(context) && action.OnExecute(context);
            Console.WriteLine("step result: " + result);
            foreach (string name in Variables)
                Console.WriteLine(name + "=" + Environment.GetEnvironmentVariable(name));
            return result ? 0 : 1;
        }
    }

    /// <summary>A step's context: its properties, and the log lines it sends.</summary>
    public class StepContext : IFBCustomActionValidateContext, IFBCustomActionExecuteContext, IFBCustomActionProperties
    {
        readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> Log = new List<string>();

        /// <summary>Takes Name=Value pairs; anything without "=" is skipped.</summary>
        public StepContext(params string[] nameValuePairs)
        {
            foreach (string pair in nameValuePairs)
            {
                int equals = pair.IndexOf('=');
                if (equals > 0) properties[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
        }

        public IFBCustomActionProperties Properties { get { return this; } }

        public void SendLogMessage(string Message)
        {
            Log.Add(Message);
            Console.WriteLine("[step log] " + Message);
        }

        public string get_PropertyAsString(string PropertyName)
        {
            string value;
            return properties.TryGetValue(PropertyName, out value) ? value : "";
        }

        public bool get_PropertyAsBoolean(string PropertyName)
        {
            return bool.Parse(get_PropertyAsString(PropertyName) == "" ? "false" : get_PropertyAsString(PropertyName));
        }
    }
}
