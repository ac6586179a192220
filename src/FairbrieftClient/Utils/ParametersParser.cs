using System;
using System.Collections.Generic;
using FairbrieftClient.UI;

namespace FairbrieftClient.Utils
{
    /// <summary>
    /// Reads command line arguments. "--Name" calls the switch or parameter registered under that
    /// name, ignoring case; a parameter takes the next argument as its value. Every other argument
    /// goes to the handler given to the constructor.
    /// </summary>
    public class ParametersParser
    {
        private readonly Action<string> ArgumentHandler;
        private readonly Dictionary<string, Action> Switches = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Tuple<Action<string>, bool>> Parameters = new Dictionary<string, Tuple<Action<string>, bool>>(StringComparer.OrdinalIgnoreCase);

        public ParametersParser(Action<string> ArgumentHandler)
        {
            this.ArgumentHandler = ArgumentHandler;
        }

        public void RegisterSwitch(string Name, Action Handler)
        {
            Switches[Name] = Handler;
        }

        /// <summary>
        /// The value of a credential parameter is never written to the log.
        /// </summary>
        public void RegisterParameter(string Name, Action<string> Handler, bool IsCredential)
        {
            Parameters[Name] = Tuple.Create(Handler, IsCredential);
        }

        /// <summary>
        /// A parameter that is last or followed by another "--" argument has no value: it is
        /// logged and skipped, as is an unknown "--Name".
        /// </summary>
        public void Parse(string[] Args)
        {
            for (int i = 0; i < Args.Length; i++)
            {
                string Arg = Args[i];
                if (!Arg.StartsWith("--"))
                {
                    ArgumentHandler(Arg);
                    continue;
                }
                string Name = Arg.Substring(2);
                if (Switches.TryGetValue(Name, out Action Switch))
                {
                    QuickLogger.LogInfo($"Switch {Arg}");
                    Switch();
                }
                else if (Parameters.TryGetValue(Name, out var Parameter))
                {
                    if (i + 1 >= Args.Length || Args[i + 1].StartsWith("--"))
                    {
                        QuickLogger.LogWarning($"Parameter {Arg} has no value, skipped");
                        continue;
                    }
                    string Value = Args[++i];
                    QuickLogger.LogInfo($"Parameter {Arg}: {(Parameter.Item2 ? "******" : Value)}");
                    Parameter.Item1(Value);
                }
                else
                {
                    QuickLogger.LogWarning($"Unknown argument {Arg}, skipped");
                }
            }
        }
    }
}
