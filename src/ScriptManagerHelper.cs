using System;
using System.Web.UI;

namespace DrameTec.TextMenu
{
    /// <summary>
    /// Hands script registrations on to the ASP.NET AJAX ScriptManager of the control's page.
    /// </summary>
    public class ScriptManagerHelper
    {
        private Control control;

        /// <summary>
        /// ScriptManagerHelper constructor.
        /// </summary>
        public ScriptManagerHelper( Control control )
        {
            this.control = control;
        }

        /// <summary>
        /// True when a ScriptManager is on the control's page.
        /// </summary>
        public bool IsAjax
        {
            get
            {
                return ( control.Page != null && ScriptManager.GetCurrent( control.Page ) != null );
            }
        }

        /// <summary>
        /// Registers a script file include with the ScriptManager.
        /// </summary>
        public void RegisterClientScriptInclude( Control control , string key , string url )
        {
            ScriptManager.RegisterClientScriptInclude( control , control.GetType() , key , url );
        }

        /// <summary>
        /// Registers a startup script with the ScriptManager.
        /// </summary>
        public void RegisterStartupScript( Control control , string key , string script , bool addScriptTags )
        {
            ScriptManager.RegisterStartupScript( control , control.GetType() , key , script , addScriptTags );
        }
    }
}
