/*
 * Runs a command-line verb by reflection over this assembly. Static methods marked with
 * ConsoleCommandAttribute become commands, and static properties marked with
 * ConsoleOptionAttribute become global options. The first positional argument picks the command,
 * options anywhere on the line set globals or parameters, and the remaining positional values fill
 * positional parameters in order. Every input error is raised as ConsoleArgumentException and
 * reported as a message, a command list and exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Privobex.Consolation
{
    public static class ConsoleApplication
    {
        public static int Run(string[] args)
        {
            var assembly = typeof(ConsoleApplication).Assembly;
            var types = assembly.GetTypes();
            // Command names compare ignoring case; ToDictionary throws on two commands with one
            // name, and since this runs before the try block that error never becomes usage
            // output.
            var commands = (from t in types
                            from m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                            let a = (ConsoleCommandAttribute)Attribute.GetCustomAttribute(m, typeof(ConsoleCommandAttribute))
                            where a != null
                            select new { a.Name, Method = m })
                           .ToDictionary(c => c.Name, c => c.Method, StringComparer.OrdinalIgnoreCase);

            var globals = (from t in types
                           from p in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                           where Attribute.IsDefined(p, typeof(ConsoleOptionAttribute))
                           select new GlobalConsoleOption(p)).ToList();

            try
            {
                var processed = args.Select(ProcessArgument).ToList();
                var positional = processed.Where(a => !a.IsOption).ToList();
                if (positional.Count == 0)
                    throw new ConsoleArgumentException("No command specified.");

                if (!commands.TryGetValue(positional[0].RawValue, out var method))
                    throw new ConsoleArgumentException($"Unknown command: {positional[0].RawValue}");

                var parameters = method.GetParameters().Select(p => new ParameterConsoleOption(p)).ToList();
                var options = globals.Cast<ConsoleOption>().Concat(parameters).ToList();

                // Options are applied before positional values, so their place on the line does
                // not matter; globals come first in the list, so a global option wins over a
                // parameter of the same name.
                foreach (var arg in processed.Where(a => a.IsOption))
                {
                    var option = options.FirstOrDefault(o => string.Equals(o.Name, arg.Name, StringComparison.OrdinalIgnoreCase) || o.Aliases.Contains(arg.Name));
                    if (option == null)
                        throw new ConsoleArgumentException($"Unknown option: --{arg.Name}");

                    // '--name=' yields an empty but non-null value, so it goes through SetValue
                    // even when the option is a flag.
                    if (arg.OptionValue != null)
                        option.SetValue(arg.OptionValue);
                    else if (option.IsFlag)
                        option.SetFlag(arg.EnableDisable ?? true);
                    else
                        throw new ConsoleArgumentException($"Missing value for --{arg.Name}");
                }

                var values = positional.Skip(1).ToList();
                // Positional parameters left without a value keep their defaults and fail only
                // later, if they are marked required.
                foreach (var parameter in parameters.Where(p => p.IsPositional))
                {
                    if (values.Count == 0)
                        break;
                    parameter.SetValue(values[0].RawValue);
                    values.RemoveAt(0);
                }

                if (values.Count > 0)
                    throw new ConsoleArgumentException($"Unexpected argument: {values[0].RawValue}");

                var missing = parameters.FirstOrDefault(p => p.IsRequired && !p.HasValue);
                if (missing != null)
                    throw new ConsoleArgumentException($"Missing required value: {missing.Name}");

                // Exceptions thrown by the command itself arrive wrapped in
                // TargetInvocationException, so the catch below does not handle them.
                method.Invoke(null, parameters.Select(p => p.CurrentValue).ToArray());
                return 0;
            }
            catch (ConsoleArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine();
                Console.Error.WriteLine("Commands:");
                foreach (var command in commands)
                    Console.Error.WriteLine("  " + command.Key + string.Concat(command.Value.GetParameters().Select(p => " " + p.Name)));

                Environment.ExitCode = 1;
                return 1;
            }
        }

        private static ProcessedArgument ProcessArgument(string arg)
        {
            if (!arg.StartsWith("--"))
                return new ProcessedArgument { RawValue = arg };

            // Example: '--out=a=b' splits at the first '=' into name 'out' and value 'a=b', while
            // '--verbose-' becomes name 'verbose' with EnableDisable false; a single-dash '-x'
            // stays positional.
            var text = arg.Substring(2);
            int equals = text.IndexOf('=');
            if (equals >= 0)
                return new ProcessedArgument { RawValue = arg, IsOption = true, Name = text.Substring(0, equals), OptionValue = text.Substring(equals + 1) };

            bool? enableDisable = true;
            if (text.EndsWith("-"))
            {
                enableDisable = false;
                text = text.Substring(0, text.Length - 1);
            }

            return new ProcessedArgument { RawValue = arg, IsOption = true, Name = text, EnableDisable = enableDisable };
        }
    }
}
