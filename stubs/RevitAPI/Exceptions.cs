// Stand-in for Revit's API (the host program, not available here): the exception types that the
// add-in's code catches. Holds only what is called.
namespace Autodesk.Revit.Exceptions
{
    /// <summary>An argument is wrong (e.g. a solid that is not closed).</summary>
    public class ArgumentException : System.Exception
    {
        public ArgumentException(string message) : base(message) { }
    }

    /// <summary>Arguments that do not fit together (e.g. coincident end points of a line).</summary>
    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
}
