/*
 * Supplies the visual designer's preview of a TextMenu. GetDesignTimeHtml returns a small grey box
 * showing the control's ID and its ComponentVersion. Any exception while building that box, such
 * as the component not being a TextMenu, goes to GetErrorDesignTimeHtml, which puts the exception
 * message into the standard placeholder.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI.Design;
using System.Text;

namespace DrameTec.TextMenu.Designer
{
    public sealed class TextMenuDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            string designTimeHtml;
        
            try
            {
                StringBuilder html = new StringBuilder();

                html.Append( "<div style=\"border:1px solid black; padding: 2px; width:200; background-color:#EEEEEE; text-align: center; vertical-align: middle;\">" );
                html.Append( "<font style=\"font-family: Tahoma; font-size: 11px;\">" + ((TextMenu) Component).ID + "<br>DrameTec TextMenu v" + ((TextMenu) Component).ComponentVersion + "</font>" );
                html.Append( "</div>" );
            
                designTimeHtml = html.ToString();
            }
            catch ( Exception e )
            {
                // The override below returns a placeholder with the message, so the designer shows
                // it in place of the preview.
                designTimeHtml = GetErrorDesignTimeHtml( e );
            }

            return designTimeHtml;     
        }

        protected override string GetErrorDesignTimeHtml( Exception e )
        {
            return CreatePlaceHolderDesignTimeHtml( e.Message );
        }
    }
}
