// Stand-in for the maker's library (not in the repository): the command-line parser.
using System;
using System.Collections.Generic;

namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    public class CommandLineParser
    {
        public string Title { get; set; }
        public string Version { get; set; }
        public CommandLineCategory MainCategory { get; } = new CommandLineCategory();

        public void AddHelpOptions(params string[] names) => throw new NotImplementedException();
        public void AddVersionOptions(params string[] names) => throw new NotImplementedException();
        public void AddGlobalOptions(params string[] names) => throw new NotImplementedException();
        public void Parse(string[] args) => throw new NotImplementedException();
        public bool SpecifiedHelpOption() => throw new NotImplementedException();
        public bool SpecifiedVersionOption() => throw new NotImplementedException();
        public bool SpecifiedOption(string name) => throw new NotImplementedException();
        public void ShowTitle() => throw new NotImplementedException();
        public void ShowUsage() => throw new NotImplementedException();
        public string ReadSingleOptionParameter(string name) => throw new NotImplementedException();
        public T ReadSingleOptionParameter<T>(string name, IReadOnlyDictionary<string, T> parameters) => throw new NotImplementedException();
        public string ReadSingleOptionParameterOrDefault(string name, string defaultValue) => throw new NotImplementedException();
        public T ReadSingleOptionParameterOrDefault<T>(string name, IReadOnlyDictionary<string, T> parameters, T defaultValue) => throw new NotImplementedException();
        public IEnumerable<string[]> ReadOptionParameters(string name) => throw new NotImplementedException();
    }

    public class CommandLineCategory
    {
        public CommandLineOption Add(string name, string description = null, string displayName = null) => throw new NotImplementedException();
        public void SetAliasName(string alias, string name) => throw new NotImplementedException();
    }

    public class CommandLineOption
    {
        public CommandLineOption Param(string parameterName) => throw new NotImplementedException();
        public CommandLineOption Multiple() => throw new NotImplementedException();
        public CommandLineOption Exclusive(string otherOptionName) => throw new NotImplementedException();
        public CommandLineOption Alias(string alias) => throw new NotImplementedException();
    }
}
