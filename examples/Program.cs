/*
 * Passes the remaining arguments to one of four example runners and returns that runner's exit
 * code as the process's. A missing or unknown name prints every usage line and gives 2, the same
 * code the export and lorbenix runners return for a wrong argument count.
 */
using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// Runs the example named by the first argument with the arguments that follow it.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "Usage: Examples.exe envelope <drawerName>...\n" +
            "       Examples.exe export <clientFolder> <drawerSizeInBytes> <file>\n" +
            "       Examples.exe lorbenix <serverPort> <email> <password> <exportFolder>\n" +
            "       Examples.exe authenticator <serverUrl> <firmId>";

        /// <summary>
        /// The main thread runs in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string[] rest = args.Skip(1).ToArray();
            // The match is case-sensitive. With no arguments, FirstOrDefault gives null, which
            // falls to the usage text.
            switch (args.FirstOrDefault())
            {
                case "envelope": return EnvelopeExample.Run(rest);
                case "export": return ExportExample.Run(rest);
                case "lorbenix": return LorbeNixExample.Run(rest);
                case "authenticator": return AuthenticatorExample.Run(rest);
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }
    }
}
