/*
 * Holds process-wide path and project settings in one lazily created instance, which Current
 * returns.
 */
using System;

namespace Revit2GFCCore
{
    public class Global
    {
        static Global global = null;
        private Global() { }
        public static Global Current()
        {
            if (global == null)
                global = new Global();
            return global;
        }
        string userPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal)+  @"\GrandSoft\Revit2GFC For ";
        public void Init(string path)
        {
            // ImgPath is built from the given path, so Init must run before ImgPath is read.
            WorkPath = path;
            ImgPath = WorkPath + @"\Image\";
        }
        public string WorkPath { get; set; }
        public string UserPath { get ; set ; }
        public string ImgPath { get; set; }
        public string ProjectName { get; set; }
    }
}
