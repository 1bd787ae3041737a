// Stand-in for Revit (the host program, not available here): does Revit's part for one run. It opens
// a model file, loads the add-in from <pluginRoot>/bin, and runs one external command by class name
// as a ribbon button would; with --startup it first calls the add-in's OnStartup (and OnShutdown at
// the end), as Revit does when it loads an add-in.
//   mono RevitHost.exe [--startup <ApplicationClass>] <pluginRoot> [<modelFile> [<CommandClass> [assemblyFileName]]]
using System;
using System.IO;
using System.Linq;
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
            var list = args.ToList();
            string startup = null;
            int s = list.IndexOf("--startup");
            if (s >= 0 && s + 1 < list.Count) { startup = list[s + 1]; list.RemoveRange(s, 2); }
            if (list.Count < 1 || (startup == null && list.Count < 3))
            {
                Console.Error.WriteLine("usage: RevitHost.exe [--startup <ApplicationClass>] <pluginRoot> [<modelFile> [<CommandClass> [assemblyFileName]]]");
                return 2;
            }
            bin = Path.Combine(Path.GetFullPath(list[0]), "bin");
            AppDomain.CurrentDomain.AssemblyResolve += (o, e) =>
            {
                string file = Path.Combine(bin, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            Application app = new Application();
            UIApplication uiApp = new UIApplication(app);
            UIControlledApplication controlled = new UIControlledApplication(app);
            IExternalApplication addIn = null;
            int exit = 0;
            try
            {
                if (startup != null)
                {
                    addIn = (IExternalApplication)Create(startup, null);
                    Console.WriteLine("OnStartup: " + addIn.OnStartup(controlled));
                    PrintRibbon(controlled);
                }
                if (list.Count > 1)
                {
                    Document doc = uiApp.OpenAndActivateDocument(list[1]).Document;
                    Console.WriteLine("Opened: " + doc.Title + " (" + new FilteredElementCollector(doc).ToElementIds().Count + " elements)");
                    if (list.Count > 2)
                    {
                        IExternalCommand command = (IExternalCommand)Create(list[2], list.Count > 3 ? list[3] : null);
                        string message = "";
                        Result result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                        Console.WriteLine("Result: " + result);
                        if (!string.IsNullOrEmpty(message)) Console.WriteLine("Message: " + message);
                        exit = result == Result.Succeeded ? 0 : 1;
                    }
                    if (doc.IsValidObject) doc.Close(false);
                }
                if (addIn != null) Console.WriteLine("OnShutdown: " + addIn.OnShutdown(controlled));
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

        static void PrintRibbon(UIControlledApplication controlled)
        {
            foreach (string tab in controlled.Ui.Tabs.Keys)
                foreach (RibbonPanel panel in controlled.GetRibbonPanels(tab))
                    foreach (RibbonItem item in panel.GetItems())
                    {
                        PushButton b = item as PushButton;
                        Console.WriteLine("Ribbon: " + tab + " / " + panel.Name + " / " + item.ItemText + (b == null ? "" : " -> " + b.ClassName)
                            + (item.Enabled ? "" : " (disabled)") + (item.Visible ? "" : " (hidden)"));
                    }
        }
    }
}
