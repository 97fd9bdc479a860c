// Example host: does the installer's part with the Windows Installer stand-in
// (stubs/Microsoft.Deployment.WindowsInstaller). It creates a Session with the NAME=VALUE arguments as
// properties, runs the custom action CustomActionPlaceHolder and prints its result after the log.
using System;
using Microsoft.Deployment.WindowsInstaller;
using SetupHelper;

namespace SetupHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var session = new Session();
            foreach (var argument in args)
            {
                var separator = argument.IndexOf('=');
                if (separator < 1)
                {
                    Console.Error.WriteLine("Usage: SetupHost.exe [NAME=VALUE ...]");
                    return 2;
                }
                session[argument.Substring(0, separator)] = argument.Substring(separator + 1);
            }

            var result = CustomActions.CustomActionPlaceHolder(session);
            Console.WriteLine("CustomActionPlaceHolder: " + result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
