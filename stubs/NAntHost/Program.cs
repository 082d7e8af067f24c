// Stand-in for NAnt, the host that loads the tasks from a build file; it is not rebuilt. It does
// its part for one task and no more: finds the task class by its [TaskName], sets the properties
// by their [TaskAttribute] names, executes it, and prints the task's log lines, a BuildException's
// message and exit code, and the profiling variables the build's next step would inherit.
using System;
using System.Linq;
using System.Reflection;
using NAnt.Core;
using NAnt.Core.Attributes;

namespace NAntHost
{
    public static class Program
    {
        static readonly string[] Variables = { "Cor_Enable_Profiling", "COR_PROFILER", "COMPLUS_Version", "TMOCK_BUILD", "TMOCK_VERBOSE", "TMOCK_LOGPATH" };

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: NAntHost TASKNAME [attribute=value ...]");
                return 2;
            }
            int exitCode = 0;
            try
            {
                CreateTask(args[0], args.Skip(1).ToArray()).Execute();
                Console.WriteLine("BUILD SUCCEEDED");
            }
            catch (BuildException e)
            {
                Console.WriteLine("BUILD FAILED: " + e.Location + ": " + e.Message);
                exitCode = 1;
            }
            foreach (string name in Variables)
                Console.WriteLine(name + "=" + Environment.GetEnvironmentVariable(name));
            return exitCode;
        }

        /// <summary>Creates the task named by its [TaskName] and sets its attribute=value pairs.</summary>
        public static Task CreateTask(string taskName, params string[] attributes)
        {
            Type type = typeof(TypeMock.NAntBuild.TypeMockStartTask).Assembly.GetTypes().First(t =>
            {
                var name = (TaskNameAttribute)Attribute.GetCustomAttribute(t, typeof(TaskNameAttribute));
                return name != null && name.Name == taskName;
            });
            Task task = (Task)Activator.CreateInstance(type);
            task.Location = new Location("command line");
            foreach (string pair in attributes)
            {
                int equals = pair.IndexOf('=');
                PropertyInfo property = type.GetProperties().First(p =>
                {
                    var attribute = (TaskAttributeAttribute)Attribute.GetCustomAttribute(p, typeof(TaskAttributeAttribute));
                    return attribute != null && attribute.Name == pair.Substring(0, equals);
                });
                property.SetValue(task, Convert.ChangeType(pair.Substring(equals + 1), property.PropertyType));
            }
            return task;
        }
    }
}
