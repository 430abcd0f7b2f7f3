// Stand-in for Opencoding's developer console (Opencoding.CommandHandlerSystem): a registry of the [CommandHandler]
// members of registered objects that runs a typed command line from the host's console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Opencoding.CommandHandlerSystem
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class CommandHandlerAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class AutocompleteAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are dropped, so unlike the console package no autocompletion source is
        /// kept for the parameter.
        /// </summary>
        public AutocompleteAttribute(Type type, string methodName) { }
    }

    public static class CommandHandlers
    {
        static readonly List<object> _targets = new List<object>();

        public static string CurrentExecutingCommand { get; private set; }

        public static void RegisterCommandHandlers(object target)
        {
            if (!_targets.Contains(target)) _targets.Add(target);
        }

        public static void UnregisterCommandHandlers(object target) => _targets.Remove(target);

        internal static void Execute(string commandLine)
        {
            var words = Regex.Matches(commandLine, "\"([^\"]*)\"|\\S+")
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            if (words.Length == 0) return;
            var args = words.Skip(1).ToArray();
            _targets.RemoveAll(t => t is UnityEngine.Object o && o == null);
            var handlers = new List<(object target, MemberInfo member)>();
            foreach (var target in _targets)
                foreach (var member in target.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attribute = member.GetCustomAttribute<CommandHandlerAttribute>();
                    if (attribute != null && string.Equals(attribute.Name ?? member.Name, words[0], StringComparison.OrdinalIgnoreCase))
                        handlers.Add((target, member));
                }
            if (handlers.Count == 0)
            {
                Console.WriteLine("Unknown command: " + words[0]);
                return;
            }
            foreach (var (target, member) in handlers)
            {
                var property = member as PropertyInfo;
                var parameters = property == null ? ((MethodInfo)member).GetParameters()
                    : args.Length == 0 ? new ParameterInfo[0] : property.SetMethod?.GetParameters() ?? new ParameterInfo[0];
                var values = Convert(parameters, args);
                if (values == null)
                {
                    Console.WriteLine("Bad arguments for " + words[0] + ", expected: " + words[0] + " "
                        + (property != null ? "[value]" : string.Join(" ", parameters.Select(p => p.IsOptional ? "[" + p.Name + "]" : p.Name))));
                    return;
                }
                CurrentExecutingCommand = commandLine;
                try
                {
                    if (property == null)
                    {
                        var result = ((MethodInfo)member).Invoke(target, values);
                        if (((MethodInfo)member).ReturnType != typeof(void)) Console.WriteLine(result);
                    }
                    else if (values.Length == 0) Console.WriteLine(words[0] + " = " + property.GetValue(target));
                    else property.SetValue(target, values[0]);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                finally
                {
                    CurrentExecutingCommand = null;
                }
            }
        }

        static object[] Convert(ParameterInfo[] parameters, string[] args)
        {
            if (args.Length > parameters.Length || args.Length < parameters.Count(p => !p.IsOptional)) return null;
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                try
                {
                    values[i] = i >= args.Length ? parameters[i].DefaultValue
                        : type.IsEnum ? Enum.Parse(type, args[i], true)
                        : System.Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
                {
                    return null;
                }
            }
            return values;
        }
    }
}

namespace Opencoding.Shared
{
    // The console package's shared helpers: the game imports the namespace but calls nothing of it.
    public static class SharedHelpers { }
}
