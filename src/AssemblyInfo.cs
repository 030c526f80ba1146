using System.Web.UI;

// The stylesheet and client script that TextMenu.Render links through WebResource.axd.
[ assembly: WebResource( "DrameTec.TextMenu.Resources.style.css" , "text/css" ) ]
[ assembly: WebResource( "DrameTec.TextMenu.Resources.script.min.js" , "text/javascript" ) ]
