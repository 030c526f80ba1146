/*
 * Hosts an ASP.NET application in a second application domain over a fresh temporary folder, so
 * tests can write .aspx pages and request them without a web server. Site builds the folder, fills
 * its bin/ and starts a Host there. Page writes a file and calls Get, which crosses into the Host;
 * the Host runs the request through HttpRuntime with a Request that captures the body in a
 * StringWriter and keeps the Content-Type header. Dispose removes the folder again.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace DrameTec.TextMenu.Tests
{
    /// <summary>
    /// An ASP.NET application hosted in this process over a temporary folder whose bin/ holds
    /// the control's assembly; tests write .aspx pages into it and request them.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Prefixed to every page; the Register directive maps the tm tag prefix to the control's
        /// namespace and assembly, which the hosted application must find in bin/.
        /// </summary>
        public const string Header =
            "<%@ Page Language=\"C#\" %>\n" +
            "<%@ Register TagPrefix=\"tm\" Namespace=\"DrameTec.TextMenu\" Assembly=\"DrameTec.TextMenu\" %>\n";

        private readonly string folder;
        private readonly Host host;

        public Site()
        {
            // The GUID gives each Site a folder of its own.
            folder = Path.Combine( Path.GetTempPath() , "textmenu-tests-" + Guid.NewGuid().ToString( "N" ) );
            Directory.CreateDirectory( Path.Combine( folder , "bin" ) );
            // Every DLL beside the test assembly is copied, so the hosted application can load the
            // control together with whatever it references.
            foreach ( string dll in Directory.GetFiles( AppDomain.CurrentDomain.BaseDirectory , "*.dll" ) )
            {
                File.Copy( dll , Path.Combine( folder , "bin" , Path.GetFileName( dll ) ) );
            }
            // Virtual path "/app" is why resolved URLs in the tests start with /app/; the Host
            // type must itself be loadable from the copied bin/.
            host = (Host) ApplicationHost.CreateApplicationHost( typeof( Host ) , "/app" , folder );
        }

        /// <summary>
        /// Writes the page, header first, and returns what a request for it answers.
        /// </summary>
        public string Page( string name , string body )
        {
            // An existing page of the same name is overwritten.
            File.WriteAllText( Path.Combine( folder , name ) , Header + body );
            string contentType;
            return Get( name , "" , out contentType );
        }

        public string Get( string page , string query , out string contentType )
        {
            return host.Get( page , query , out contentType );
        }

        public void Dispose()
        {
            // A failed delete leaves the folder behind instead of failing the test run.
            try { Directory.Delete( folder , true ); } catch ( IOException ) { }
        }
    }

    /// <summary>
    /// As a MarshalByRefObject it is called through a proxy, so Get runs inside the hosted
    /// application domain and only strings cross back.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public string Get( string page , string query , out string contentType )
        {
            // SimpleWorkerRequest writes the response body into this writer.
            StringWriter writer = new StringWriter();
            Request request = new Request( page , query , writer );
            HttpRuntime.ProcessRequest( request );
            contentType = request.ContentType;
            return writer.ToString();
        }

        /// <summary>
        /// A null lease keeps the remoting proxy alive for as long as the fixture lives, instead of
        /// expiring after idle time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class Request : SimpleWorkerRequest
    {
        /// <summary>
        /// Stays null unless the response sends a Content-Type header.
        /// </summary>
        public string ContentType;

        public Request( string page , string query , TextWriter output ) : base( page , query , output )
        {
        }

        /// <summary>
        /// Only Content-Type is kept; every other known response header is dropped.
        /// </summary>
        public override void SendKnownResponseHeader( int index , string value )
        {
            if ( index == HeaderContentType )
            {
                ContentType = value;
            }
        }
    }
}
