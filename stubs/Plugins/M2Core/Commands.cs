// Stand-in for M2Core (the author's shared library): console commands registered in the game console.
using System.Collections.Generic;
using System.Linq;

namespace M2Core.Commands
{
    public sealed class CommandInput
    {
        /// <summary>The typed words after the command name.</summary>
        public string[] Args { get; }

        public CommandInput(string[] args) => Args = args;
    }

    public abstract class ModCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;

        /// <summary>Tab-completion options for the first argument; null for none.</summary>
        public virtual List<string> Options() => null;

        public abstract void Run(CommandInput input);

        /// <summary>Adds the command to the game console.</summary>
        public static void Register(ModCommand command) =>
            new Terminal.ConsoleCommand(command.Name, command.Help,
                args => command.Run(new CommandInput(args.Args.Skip(1).ToArray())),
                command.IsCheat, optionsFetcher: command.Options);
    }
}
