/*
 * Contract for sending one HTTP request and getting its response back.
 */
using System.Web;
using System.Web.Script.Serialization;


namespace Revit2GFCLogin
{
    public interface IHttpProvider
    {
        HttpResponseParameter Excute(HttpRequestParameter requestParameter);
    }
}
