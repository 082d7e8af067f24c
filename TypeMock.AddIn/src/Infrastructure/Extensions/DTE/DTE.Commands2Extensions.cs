using System;
using EnvDTE;
using EnvDTE80;

namespace TypeMock.AddIn.Infrastructure.Extensions.DTE
{
    public static class Commands2Extensions
    {
        /// <summary>
        /// Returns the command named prefix.name, or null when the IDE has none.
        /// </summary>
        public static Command TryGetCommand(Commands2 commands, string name, string prefix)
        {
            try
            {
                return commands.Item(prefix + "." + name, -1);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
