// Stand-in for Revit (the host program, not available here): does Revit's part for one run. It opens
// a model file, loads the add-in from <pluginRoot>/bin, and runs one external command by class name
// as a ribbon button would. It starts no add-in: the add-in's start names WPF types, which do not
// load here, so nothing that the start sets up (ribbon, panes) exists in this run.
//   mono RevitHost.exe <pluginRoot> <modelFile> <CommandClass> [assemblyFileName]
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
                Console.Error.WriteLine("usage: RevitHost.exe <pluginRoot> <modelFile> <CommandClass> [assemblyFileName]");
                return 2;
            }
            bin = Path.Combine(Path.GetFullPath(args[0]), "bin");
            AppDomain.CurrentDomain.AssemblyResolve += (o, e) =>
            {
                string file = Path.Combine(bin, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            UIApplication uiApp = new UIApplication(new Application());
            int exit;
            try
            {
                Document doc = uiApp.OpenAndActivateDocument(args[1]).Document;
                Console.WriteLine("Opened: " + doc.Title + " (" + new FilteredElementCollector(doc).ToElementIds().Count + " elements)");
                IExternalCommand command = (IExternalCommand)Create(args[2], args.Length > 3 ? args[3] : null);
                string message = "";
                Result result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Console.WriteLine("Result: " + result);
                if (!string.IsNullOrEmpty(message)) Console.WriteLine("Message: " + message);
                exit = result == Result.Succeeded ? 0 : 1;
                // Revit keeps running after a command: the windows it left open (the export report) stay until closed.
                while (System.Windows.Forms.Application.OpenForms.Count > 0)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                if (doc.IsValidObject) doc.Close(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + (ex is TargetInvocationException ? ex.InnerException : ex));
                exit = 3;
            }
            return exit;
        }

        /// <summary>Instantiates the class by full name from the given add-in assembly, or from the
        /// first one in the plugin's bin folder that holds it (internal classes too, as Revit does).</summary>
        static object Create(string className, string assemblyFile)
        {
            var files = assemblyFile != null ? new[] { Path.Combine(bin, assemblyFile) } : Directory.GetFiles(bin, "*.dll");
            foreach (string file in files)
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
