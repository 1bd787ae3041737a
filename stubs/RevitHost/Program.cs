// Stand-in for Revit (the host program, not available here): does Revit's part for one session. It
// opens a model file, loads the add-in from <pluginRoot>/bin, and runs external commands by class
// name one after another on that document, as ribbon buttons would. It starts no add-in: the add-in's
// start names WPF types, which do not load here, so nothing that the start sets up (ribbon, panes)
// exists in this session; a later command finds only what the earlier commands' own code left.
//   mono RevitHost.exe <pluginRoot> <modelFile> <CommandClass> [<CommandClass> ...]
using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    static class Program
    {
        static string bin;

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: RevitHost.exe <pluginRoot> <modelFile> <CommandClass> [<CommandClass> ...]");
                return 2;
            }
            bin = Path.Combine(Path.GetFullPath(args[0]), "bin");
            AppDomain.CurrentDomain.AssemblyResolve += (o, e) =>
            {
                string file = Path.Combine(bin, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            UIApplication uiApp = new UIApplication(new Application());
            Document doc;
            try
            {
                doc = uiApp.OpenAndActivateDocument(args[1]).Document;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex);
                return 3;
            }
            Console.WriteLine("Opened: " + doc.Title + " (" + new FilteredElementCollector(doc).ToElementIds().Count + " elements)");
            int exit = 0;
            for (int i = 2; i < args.Length; i++)
                exit = Run(uiApp, args[i]);
            // Revit keeps running after a command: the windows the commands left open (About, the
            // export report) stay until closed.
            while (System.Windows.Forms.Application.OpenForms.Count > 0)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            if (doc.IsValidObject) doc.Close(false);
            return exit;
        }

        /// <summary>Runs one command on the active document; a failed command is reported and the
        /// session goes on, as in Revit.</summary>
        static int Run(UIApplication uiApp, string className)
        {
            Console.WriteLine("Command: " + className);
            try
            {
                IExternalCommand command = (IExternalCommand)Create(className);
                string message = "";
                Result result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Console.WriteLine("Result: " + result);
                if (!string.IsNullOrEmpty(message)) Console.WriteLine("Message: " + message);
                return result == Result.Succeeded ? 0 : 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + (ex is TargetInvocationException ? ex.InnerException : ex));
                return 3;
            }
        }

        /// <summary>Instantiates the class by full name from the first assembly in the plugin's bin
        /// folder that holds it (internal classes too, as Revit does).</summary>
        static object Create(string className)
        {
            foreach (string file in Directory.GetFiles(bin, "*.dll"))
            {
                Type t;
                try { t = Assembly.LoadFrom(file).GetType(className); }
                catch (BadImageFormatException) { continue; }
                if (t != null) return Activator.CreateInstance(t, true);
            }
            throw new TypeLoadException("No class " + className + " in " + bin);
        }
    }
}
