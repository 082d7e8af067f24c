// Stand-in for NAnt's task API (NAnt.Core.dll), which no registry serves: the members the tasks
// call. NAnt itself, which loads the tasks from a build file, is not rebuilt; see NAntHost.
using System;

namespace NAnt.Core
{
    public enum Level
    {
        Debug,
        Verbose,
        Info,
        Warning,
        Error
    }

    /// <summary>Where in the build a task stands; printed with its errors.</summary>
    public class Location
    {
        readonly string place;

        public Location(string place) { this.place = place; }

        public override string ToString() { return place; }
    }

    public class BuildException : Exception
    {
        public BuildException(string message, Location location) : base(message)
        {
            Location = location;
        }

        public Location Location { get; private set; }
    }

    public abstract class Task
    {
        Location location = new Location("(unknown location)");

        public Location Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>The task's name, from its [TaskName].</summary>
        public string Name
        {
            get
            {
                var name = (Attributes.TaskNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(Attributes.TaskNameAttribute));
                return name == null ? GetType().Name : name.Name;
            }
        }

        public void Execute()
        {
            ExecuteTask();
        }

        protected abstract void ExecuteTask();

        /// <summary>Writes a message to the build log, as NAnt's console logger does.</summary>
        public void Log(Level messageLevel, string message)
        {
            Console.WriteLine("[{0}] {1}{2}", Name, messageLevel == Level.Error ? "Error: " : "", message);
        }
    }
}

namespace NAnt.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TaskNameAttribute : Attribute
    {
        public TaskNameAttribute(string name) { Name = name; }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TaskAttributeAttribute : Attribute
    {
        public TaskAttributeAttribute(string name) { Name = name; }

        public string Name { get; private set; }

        public bool Required { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class BuildElementAttribute : Attribute
    {
        public BuildElementAttribute(string name) { Name = name; }

        public string Name { get; private set; }
    }

    /// <summary>Marks an attribute whose text must read as a boolean.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BooleanValidatorAttribute : Attribute
    {
    }
}
