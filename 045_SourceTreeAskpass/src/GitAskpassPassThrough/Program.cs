/*
 * Prints the assembly version and stops when any argument is a version flag; otherwise writes the
 * answer from AskpassPassThrough with GcmRunner to standard output with no trailing newline, so a
 * null answer prints nothing.
 */
using System;
using SourceTree.Askpass.GcmPassThrough;
using slf4net;

namespace SourceTree.Askpass.GitAskpassPassThrough
{
    class Program
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(Program));

        static void Main(string[] args)
        {
            Logger.Debug("Start Program: args [{0}]", string.Join(",", args));
            foreach (var arg in args)
            {
                // Comparisons are exact and case-sensitive, and a flag at any argument position
                // counts, e.g. "-V" does not.
                if ("version".Equals(arg) || "-version".Equals(arg) || "--version".Equals(arg)
                    || "-v".Equals(arg) || "--v".Equals(arg) || "/v".Equals(arg))
                {
                    string version = typeof(Program).Assembly.GetName().Version.ToString();
                    Console.Write("Git Credentials Manager Passthrough Askpass v");
                    Console.WriteLine(version);

                    Logger.Debug("End Program");
                    return;
                }
            }

            AskpassPassThrough askpassPassThrough = new AskpassPassThrough(new GcmRunner());
            Console.Write(askpassPassThrough.Run());
            Logger.Debug("End Program");
        }
    }
}
