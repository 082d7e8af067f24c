// Stand-in for Visual Studio, the IDE that hands an add-in its objects; the IDE is not rebuilt.
// Castle.Core DynamicProxy makes the DTE2, Commands2, Command, AddIn and command-bar objects that
// the add-in calls: controls kept per command bar with their captions, AddNamedCommand2 and Item to
// make and find commands, AddControl and Controls.Add to place buttons and popups, Delete to remove
// them, and Bindings per command. The menu bar holds one popup, "Tools".
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio.StandIn
{
    public class Ide
    {
        static readonly ProxyGenerator Generator = new ProxyGenerator();

        readonly Dictionary<object, Bar> bars = new Dictionary<object, Bar>();
        readonly List<Command> commands = new List<Command>();

        public Ide()
        {
            Bar menuBar = NewBar("MenuBar");
            ((CommandBarControl)AddControl(menuBar, MsoControlType.msoControlPopup, null, "")).Caption = "Tools";
            // Commands live only in this Ide instance, where Visual Studio keeps named commands
            // across sessions until they are deleted.
            Commands = Make<Commands2>(new ComObject()
                .On("AddNamedCommand2", a => AddCommand((EnvDTE.AddIn)a[0], (string)a[1], (string)a[2]))
                .On("Item", a => FindCommand((string)a[0]))
                .On("get_Count", a => commands.Count)
                .On("GetEnumerator", a => commands.ToArray().GetEnumerator()));
            CommandBars commandBars = Make<CommandBars>(new ComObject()
                .On("get_Item", a => bars.Values.First(b => b.Name == (string)a[0]).CommandBar));
            Dte = Make<DTE2>(new ComObject().Set("Commands", Commands).Set("CommandBars", commandBars));
        }

        public DTE2 Dte { get; private set; }

        public Commands2 Commands { get; private set; }

        public EnvDTE.AddIn LoadAddIn(string progId)
        {
            return Make<EnvDTE.AddIn>(new ComObject().Set("ProgID", progId).Set("DTE", Dte));
        }

        /// <summary>The captions of a command bar's controls, in order.</summary>
        public string[] Captions(CommandBar bar)
        {
            return bars[bar].Controls.Cast<CommandBarControl>().Select(c => c.Caption).ToArray();
        }

        Command AddCommand(EnvDTE.AddIn addIn, string name, string buttonText)
        {
            string fullName = addIn.ProgID + "." + name;
            if (commands.Any(c => c.Name == fullName))
                throw new ArgumentException("A command named " + fullName + " already exists.");
            ComObject state = new ComObject().Set("Name", fullName).Set("Bindings", new object[0]);
            Command command = Make<Command>(state
                .On("Delete", a => commands.Remove((Command)state.Proxy))
                .On("AddControl", a => AddControl(bars[a[0]], MsoControlType.msoControlButton, a[1], buttonText)));
            commands.Add(command);
            return command;
        }

        Command FindCommand(string name)
        {
            Command command = commands.FirstOrDefault(c => c.Name == name);
            if (command == null)
                throw new ArgumentException("There is no command named " + name + ".");
            return command;
        }

        Bar NewBar(string name)
        {
            Bar bar = new Bar { Name = name };
            bar.ControlsProxy = Make<CommandBarControls>(new ComObject()
                .On("Add", a => AddControl(bar, (MsoControlType)a[0], a[3], ""))
                .On("get_Count", a => bar.Controls.Count)
                .On("get_Item", a => a[0] is string ? bar.Controls.Cast<CommandBarControl>().First(c => c.Caption == (string)a[0]) : bar.Controls[(int)a[0] - 1])
                .On("GetEnumerator", a => bar.Controls.ToArray().GetEnumerator()));
            bar.CommandBar = Make<CommandBar>(new ComObject().Set("Name", name).Set("Controls", bar.ControlsProxy));
            bars[bar.CommandBar] = bar;
            return bar;
        }

        /// <summary>Places a control before the 1-based position, or last.</summary>
        object AddControl(Bar bar, MsoControlType type, object before, string caption)
        {
            ComObject state = new ComObject().Set("Caption", caption);
            state.On("Delete", a => bar.Controls.Remove(state.Proxy));
            object control;
            if (type == MsoControlType.msoControlPopup)
            {
                Bar inner = NewBar(caption);
                control = Make<CommandBarPopup>(state.Set("Controls", inner.ControlsProxy).Set("CommandBar", inner.CommandBar), typeof(CommandBarControl));
            }
            else
            {
                control = Make<CommandBarButton>(state, typeof(CommandBarControl));
            }
            int position = before is int ? (int)before - 1 : bar.Controls.Count;
            bar.Controls.Insert(Math.Max(0, Math.Min(position, bar.Controls.Count)), control);
            return control;
        }

        static T Make<T>(ComObject state, params Type[] alsoImplements)
        {
            state.Proxy = Generator.CreateInterfaceProxyWithoutTarget(typeof(T), alsoImplements, state);
            return (T)state.Proxy;
        }

        class Bar
        {
            public string Name;
            public readonly List<object> Controls = new List<object>();
            public CommandBar CommandBar;
            public CommandBarControls ControlsProxy;
        }

        /// <summary>A COM object's state: properties kept by name, and the methods it answers.</summary>
        class ComObject : IInterceptor
        {
            readonly Dictionary<string, object> properties = new Dictionary<string, object>();
            readonly Dictionary<string, Func<object[], object>> methods = new Dictionary<string, Func<object[], object>>();
            public object Proxy;

            public ComObject Set(string name, object value)
            {
                properties[name] = value;
                return this;
            }

            public ComObject On(string name, Func<object[], object> body)
            {
                methods[name] = body;
                return this;
            }

            public void Intercept(IInvocation invocation)
            {
                string name = invocation.Method.Name;
                Type type = invocation.Method.ReturnType;
                Func<object[], object> body;
                object value;
                if (methods.TryGetValue(name, out body))
                    value = body(invocation.Arguments);
                else if (name.StartsWith("set_"))
                    value = properties[name.Substring(4)] = invocation.Arguments[0];
                else if (!name.StartsWith("get_") || !properties.TryGetValue(name.Substring(4), out value))
                    value = null;
                if (type == typeof(void))
                    return;
                // Any member with no handler and no stored property gives null or a zeroed value,
                // where Visual Studio's objects return their real state.
                invocation.ReturnValue = value == null && type.IsValueType ? Activator.CreateInstance(type) : value;
            }
        }
    }
}
