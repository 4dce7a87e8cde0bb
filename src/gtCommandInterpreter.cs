using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The developer console's command table. Commands are registered by name with a category, a
/// help text and a handler (torveLioConsole.AddCommand), aliases add further names for a
/// registered command. ProcessCommand runs one typed line: the first word names the command
/// (upper or lower case), the other words are its arguments, and the handler's answer is
/// returned for the console to show.
/// </summary>
public class gtCommandInterpreter
{
    /// <summary>
    /// A command handler: gets the name the command was typed with and its arguments, answers the
    /// text the console shows.
    /// </summary>
    public delegate string CommandFunction(string commandName, string[] args);

    #region Fields

    class Command
    {
        public string Name;
        public string Category;
        public string Description;
        public CommandFunction Function;
    }

    static gtCommandInterpreter instance = null;

    /// <summary>Registered commands by name, in registration order for listing.</summary>
    readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
    readonly List<Command> commandOrder = new List<Command>();

    /// <summary>Alias name to the name of the command it stands for.</summary>
    readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    static readonly char[] separators = new char[] { ' ', '\t' };

    #endregion

    /// <summary>
    /// The one command table; made on first use.
    /// </summary>
    public static gtCommandInterpreter Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new gtCommandInterpreter();
            }

            return instance;
        }
    }

    #region Registration

    /// <summary>
    /// Registers a command. Registering a name again replaces the earlier command (a component
    /// created again after a restart registers its commands again).
    /// </summary>
    public void AddCommand(string name, string category, string description, CommandFunction function)
    {
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(separators) >= 0 || function == null)
        {
            gtLogger.LogError("console", gtErrorCode.BadData, "Cannot register command \"{0}\".", name);
            return;
        }

        Command command = new Command { Name = name, Category = category ?? string.Empty, Description = description ?? string.Empty, Function = function };
        Command previous;
        if (commands.TryGetValue(name, out previous))
        {
            commandOrder[commandOrder.IndexOf(previous)] = command;
        }
        else
        {
            commandOrder.Add(command);
        }

        commands[name] = command;
        aliases.Remove(name);
    }

    /// <summary>
    /// Makes alias a further name of the registered command commandName.
    /// </summary>
    public void AddCommandAlias(string commandName, string alias)
    {
        if (!commands.ContainsKey(commandName))
        {
            gtLogger.LogError("console", gtErrorCode.BadHandle, "Cannot add alias \"{0}\": no command \"{1}\".", alias, commandName);
            return;
        }

        if (string.IsNullOrEmpty(alias) || alias.IndexOfAny(separators) >= 0 || commands.ContainsKey(alias))
        {
            gtLogger.LogError("console", gtErrorCode.Duplicate, "Cannot add alias \"{0}\" for \"{1}\".", alias, commandName);
            return;
        }

        aliases[alias] = commandName;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Runs one typed line and answers the command's text. An empty line answers nothing; an
    /// unknown command or a handler that fails answers why.
    /// </summary>
    public string ProcessCommand(string line)
    {
        if (line == null)
        {
            return string.Empty;
        }

        string[] words = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return string.Empty;
        }

        string typedName = words[0].ToLowerInvariant();
        string[] args = new string[words.Length - 1];
        Array.Copy(words, 1, args, 0, args.Length);

        Command command = FindCommand(typedName);
        if (command == null)
        {
            gtLogger.LogWarning("console", "Unknown command: {0}", typedName);
            return string.Format("Unknown command: {0} (type help for the list)", typedName);
        }

        gtLogger.Log("console", "> {0}", line.Trim());
        try
        {
            string answer = command.Function(typedName, args);
            return answer ?? string.Empty;
        }
        catch (Exception e)
        {
            gtLogger.LogError("console", "Command {0} failed: {1}", typedName, e);
            return string.Format("Command {0} failed: {1}", typedName, e.Message);
        }
    }

    /// <summary>
    /// One line per command, "name (category): help", with its aliases. With a filter, only the
    /// commands of that category, or whose name starts with it.
    /// </summary>
    public string ListCommands(string prefix)
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < commandOrder.Count; ++i)
        {
            Command command = commandOrder[i];
            if (!string.IsNullOrEmpty(prefix)
                && !string.Equals(command.Category, prefix, StringComparison.OrdinalIgnoreCase)
                && !command.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            builder.Append(command.Name).Append(" (").Append(command.Category).Append("): ").Append(command.Description);
            List<string> commandAliases = GetAliases(command.Name);
            if (commandAliases.Count > 0)
            {
                builder.Append(" [").Append(string.Join(", ", commandAliases.ToArray())).Append("]");
            }

            builder.Append("\n");
        }

        return builder.ToString();
    }

    /// <summary>
    /// The categories of the registered commands, one a line, in the order first registered.
    /// </summary>
    public string ListCategories()
    {
        List<string> categories = new List<string>();
        for (int i = 0; i < commandOrder.Count; ++i)
        {
            string category = commandOrder[i].Category;
            if (!categories.Exists(c => string.Equals(c, category, StringComparison.OrdinalIgnoreCase)))
            {
                categories.Add(category);
            }
        }

        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < categories.Count; ++i)
        {
            builder.Append(categories[i]).Append("\n");
        }

        return builder.ToString();
    }

    #endregion

    #region Helpers

    Command FindCommand(string name)
    {
        Command command;
        if (commands.TryGetValue(name, out command))
        {
            return command;
        }

        string target;
        if (aliases.TryGetValue(name, out target) && commands.TryGetValue(target, out command))
        {
            return command;
        }

        return null;
    }

    List<string> GetAliases(string commandName)
    {
        List<string> result = new List<string>();
        foreach (KeyValuePair<string, string> pair in aliases)
        {
            if (string.Equals(pair.Value, commandName, StringComparison.OrdinalIgnoreCase))
            {
                result.Add(pair.Key);
            }
        }

        return result;
    }

    #endregion
}
