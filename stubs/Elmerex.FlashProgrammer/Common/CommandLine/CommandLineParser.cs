// Stand-in for the maker's library (not in the repository): the command-line parser.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    /// <summary>
    /// Options are written "-name" or "-alias". An option takes exactly as many following words as
    /// it has parameters; a word that is no option and no parameter of the option before it
    /// belongs to the option whose alias is "" (e.g. -file). Every rule that is broken throws an
    /// ArgumentException with a plain message.
    /// </summary>
    public class CommandLineParser
    {
        // Help, version and global options are the parser's own; they take no parameters and are
        // not shown in the usage text.
        private readonly List<CommandLineOption> _parserOptions = new List<CommandLineOption>();
        private readonly HashSet<string> _helpNames = new HashSet<string>();
        private readonly HashSet<string> _versionNames = new HashSet<string>();

        // Option name -> the parameters of each time it was given, in command-line order.
        private readonly Dictionary<string, List<string[]>> _given = new Dictionary<string, List<string[]>>();
        private bool _noArguments;

        public string Title { get; set; }
        public string Version { get; set; }
        public CommandLineCategory MainCategory { get; } = new CommandLineCategory();

        public void AddHelpOptions(params string[] names)
        {
            AddParserOptions(names);
            _helpNames.UnionWith(names);
        }

        public void AddVersionOptions(params string[] names)
        {
            AddParserOptions(names);
            _versionNames.UnionWith(names);
        }

        /// <summary>
        /// Options that may go with anything, even with help or version (e.g. -nologo).
        /// </summary>
        public void AddGlobalOptions(params string[] names)
        {
            AddParserOptions(names);
        }

        public void Parse(string[] args)
        {
            _given.Clear();
            _noArguments = args.Length == 0;

            var defaultOption = MainCategory.Find("");

            for (int i = 0; i < args.Length; i++)
            {
                string word = args[i];
                CommandLineOption option;
                string[] parameters;

                if (IsOptionWord(word))
                {
                    option = FindOption(word.Substring(1)) ?? throw new ArgumentException($"Unknown option: {word}");

                    parameters = new string[option.Parameters.Count];
                    for (int p = 0; p < parameters.Length; p++)
                    {
                        // A following option is never taken as a parameter: "-d -t e2" is a
                        // missing device name, not a device called "-t".
                        if (i + 1 >= args.Length || IsOptionWord(args[i + 1]))
                        {
                            throw new ArgumentException($"Missing parameter for {word}: {option.Parameters[p]}");
                        }

                        parameters[p] = args[++i];
                    }
                }
                else
                {
                    // A bare word fills the default option's only parameter.
                    option = defaultOption ?? throw new ArgumentException($"Unexpected word: {word}");
                    parameters = new[] { word };
                }

                if (!_given.TryGetValue(option.Name, out var uses))
                {
                    uses = new List<string[]>();
                    _given.Add(option.Name, uses);
                }
                else if (!option.IsMultiple)
                {
                    throw new ArgumentException($"Option -{option.Name} is given more than once");
                }

                uses.Add(parameters);
            }

            foreach (var option in MainCategory.Options.Where(o => _given.ContainsKey(o.Name)))
            {
                var other = option.ExclusiveNames.FirstOrDefault(_given.ContainsKey);
                if (other != null)
                {
                    throw new ArgumentException($"Options -{option.Name} and -{other} cannot be used together");
                }
            }
        }

        /// <summary>
        /// True when a help option was given, or no argument at all.
        /// </summary>
        public bool SpecifiedHelpOption()
        {
            return _noArguments || _helpNames.Any(_given.ContainsKey);
        }

        public bool SpecifiedVersionOption()
        {
            return _versionNames.Any(_given.ContainsKey);
        }

        /// <summary>
        /// True when the option was given under its name or any alias of it.
        /// </summary>
        public bool SpecifiedOption(string name)
        {
            var option = FindOption(name);
            return option != null && _given.ContainsKey(option.Name);
        }

        public void ShowTitle()
        {
            Terminal.WriteLine($"{Title} {Version}");
        }

        /// <summary>
        /// "Usage: ..." and one line for each option that has a description, in the order they
        /// were added: "-name, -alias &lt;param&gt;  description".
        /// </summary>
        public void ShowUsage()
        {
            string program = Assembly.GetEntryAssembly()?.GetName().Name ?? "program";
            var defaultOption = MainCategory.Find("");
            string bareWords = defaultOption == null ? "" : $" [{defaultOption.Parameters[0]} ...]";
            Terminal.WriteLine($"Usage: {program} [-option [<parameter> ...] ...]{bareWords}");
            Terminal.WriteLine();

            var lines = MainCategory.Options.Where(o => o.Description != null)
                                            .Select(o => (Left: UsageName(o), o.Description))
                                            .ToList();
            int width = lines.Max(l => l.Left.Length) + 2;
            foreach (var (left, description) in lines)
            {
                Terminal.WriteLine("  " + left.PadRight(width) + description);
            }
        }

        /// <summary>
        /// The parameter of an option that must be there; its absence is an error.
        /// </summary>
        public string ReadSingleOptionParameter(string name)
        {
            var uses = GetUses(name) ?? throw new ArgumentException(Messages.Cli.RequiredOption(name));
            return uses[0][0];
        }

        public T ReadSingleOptionParameter<T>(string name, IReadOnlyDictionary<string, T> parameters)
        {
            return ReadSingleOptionParameter(name).ToEnum(parameters);
        }

        public string ReadSingleOptionParameterOrDefault(string name, string defaultValue)
        {
            var uses = GetUses(name);
            return uses == null ? defaultValue : uses[0][0];
        }

        public T ReadSingleOptionParameterOrDefault<T>(string name, IReadOnlyDictionary<string, T> parameters, T defaultValue)
        {
            var uses = GetUses(name);
            return uses == null ? defaultValue : uses[0][0].ToEnum(parameters);
        }

        /// <summary>
        /// The parameters of every use of the option, in command-line order; none when absent.
        /// </summary>
        public IEnumerable<string[]> ReadOptionParameters(string name)
        {
            return GetUses(name)?.ToList() ?? new List<string[]>();
        }

        private void AddParserOptions(string[] names)
        {
            foreach (var name in names)
            {
                _parserOptions.Add(new CommandLineOption(name, null, null));
            }
        }

        private static bool IsOptionWord(string word)
        {
            return word.StartsWith('-');
        }

        private CommandLineOption FindOption(string name)
        {
            // The alias "" marks the option of the bare words; a lone "-" does not name it.
            if (name.Length == 0)
            {
                return null;
            }

            return _parserOptions.FirstOrDefault(o => o.Name == name) ?? MainCategory.Find(name);
        }

        private List<string[]> GetUses(string name)
        {
            var option = FindOption(name);
            return option != null && _given.TryGetValue(option.Name, out var uses) ? uses : null;
        }

        private static string UsageName(CommandLineOption option)
        {
            string name = "-" + (option.DisplayName ?? option.Name);
            foreach (var alias in option.Aliases.Where(a => a.Length > 0))
            {
                name += ", -" + alias;
            }

            foreach (var parameter in option.Parameters)
            {
                name += " " + parameter;
            }

            return name;
        }
    }

    /// <summary>
    /// A group of options with their aliases.
    /// </summary>
    public class CommandLineCategory
    {
        internal List<CommandLineOption> Options { get; } = new List<CommandLineOption>();

        /// <summary>
        /// Adds an option. Without a description it is accepted but not shown in the usage text;
        /// displayName stands for it there (e.g. "io&lt;n&gt;" for the group io0..io5).
        /// </summary>
        public CommandLineOption Add(string name, string description = null, string displayName = null)
        {
            var option = new CommandLineOption(name, description, displayName);
            Options.Add(option);
            return option;
        }

        /// <summary>
        /// Lets "-alias" stand for "-name", e.g. ("a", "auto").
        /// </summary>
        public void SetAliasName(string alias, string name)
        {
            Find(name).Aliases.Add(alias);
        }

        /// <summary>
        /// The option with that name, else the one with that alias; null when neither.
        /// </summary>
        internal CommandLineOption Find(string name)
        {
            return Options.FirstOrDefault(o => o.Name == name) ?? Options.FirstOrDefault(o => o.Aliases.Contains(name));
        }
    }

    /// <summary>
    /// One option, set up fluently after CommandLineCategory.Add.
    /// </summary>
    public class CommandLineOption
    {
        internal CommandLineOption(string name, string description, string displayName)
        {
            Name = name;
            Description = description;
            DisplayName = displayName;
        }

        internal string Name { get; }
        internal string Description { get; }
        internal string DisplayName { get; }
        internal List<string> Parameters { get; } = new List<string>();
        internal List<string> Aliases { get; } = new List<string>();
        internal List<string> ExclusiveNames { get; } = new List<string>();
        internal bool IsMultiple { get; private set; }

        /// <summary>
        /// Adds a parameter; the option then takes one more word.
        /// </summary>
        public CommandLineOption Param(string parameterName)
        {
            Parameters.Add(parameterName);
            return this;
        }

        /// <summary>
        /// Allows the option more than once; each use keeps its own parameters.
        /// </summary>
        public CommandLineOption Multiple()
        {
            IsMultiple = true;
            return this;
        }

        /// <summary>
        /// Forbids giving this option together with the other one.
        /// </summary>
        public CommandLineOption Exclusive(string otherOptionName)
        {
            ExclusiveNames.Add(otherOptionName);
            return this;
        }

        /// <summary>
        /// Same as SetAliasName; the alias "" makes the option take the bare words.
        /// </summary>
        public CommandLineOption Alias(string alias)
        {
            Aliases.Add(alias);
            return this;
        }
    }
}
