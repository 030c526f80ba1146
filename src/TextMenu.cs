/*
 * Server control that sorts menu items into a top level and named submenus, then renders them as
 * nested HTML tables followed by a client script that configures and starts the menu in the
 * browser. Items come from markup through the Items collection, which CreateChildControls replays
 * as Add calls, or from direct Add calls. AddItem files each item into ParentMenuItems or into a
 * MenuItems list keyed by parent ID, and ItemsOrder records those parent IDs in first-seen order.
 * Render walks the top-level items and then each ItemsOrder entry by index; that index links the
 * submenu div id tm_Menu_<ID>_<i> to the '<ID>_<i>' pairs handed to the client script. A session
 * flag is reset in OnPreRender and cleared at page unload, so only the first menu rendered in a
 * request emits the shared stylesheet and script references.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Drawing;
using System.Drawing.Design;
using DrameTec.TextMenu.Designer;
using System.IO;

namespace DrameTec.TextMenu
{
    /// <summary>
    /// Obout TextMenu server control.
    /// </summary>

    [ ParseChildren( true , "Items" ) ]
    [ PersistChildren( false )]
    [ ToolboxBitmap( typeof( TextMenu ) , "icon.bmp" ) ]
    [ Designer( typeof( TextMenuDesigner ), typeof( System.ComponentModel.Design.IDesigner ) ) ]

    public class TextMenu : System.Web.UI.Control , INamingContainer
    {

        #region Constructor, properties and variables

            /// <summary>
            /// Year and month from Constants joined into one string, with the month padded to two
            /// digits; set in the constructor.
            /// </summary>
            private string script_version;
        
            /// <summary>
            /// TextMenu constructor.
            /// </summary>
            public TextMenu()
            {
                // True only when LicenseManager reports design-time usage, meaning the control is
                // being created by a visual designer rather than by a page request.
                DesignMode = ( System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Designtime );
                // With version_year 2011 and version_month 3 this gives "2011" + "03" = "201103";
                // PadLeft keeps the month two digits wide, so month 11 gives "201111".
                script_version = Constants.version_year.ToString() + Constants.version_month.ToString().PadLeft( 2,'0' );
            }

            private bool DesignMode;

            /// <summary>
            /// Backing store for Items, created on first access so markup parsing and code can both
            /// add to it without a null check.
            /// </summary>
            private ItemsCollection _items;

            /// <summary>
            /// TextMenu items collection.
            /// </summary>
            [ DesignerSerializationVisibility( DesignerSerializationVisibility.Content ) ]
            [ PersistenceMode( PersistenceMode.InnerDefaultProperty ) ]
            [ NotifyParentProperty( true ) ]
            [ Category( "Behavior" ) ]
            [ Description( "TextMenu items collection." ) ]
            public ItemsCollection Items
            {
                get
                {
                    if ( _items == null )
                    {
                        _items = new ItemsCollection();
                    }
                    return _items;
                }
            }
        
            /// <summary>
            /// Initializes the menu structure.
            /// </summary>
            protected override void CreateChildControls()
            {
                // Replays each declarative item through the five-argument Add, so markup items get
                // the same ID check and "~" URL resolution as items added from code, and they join
                // any items already added.
                foreach ( Item item in Items )
                {
                    Add( item.ParentID , item.ID , item.InnerHtml , item.Url , item.UrlTarget );
                }

                base.CreateChildControls();
            }

            /// <summary>
            /// Submenu lists keyed by parent ID, each an ArrayList of Item in insertion order; a
            /// key is created here exactly when it is appended to ItemsOrder.
            /// </summary>
            private Hashtable _menuItems;
            private Hashtable MenuItems
            {
                get
                {
                    if ( _menuItems == null )
                    {
                        _menuItems = new Hashtable();
                    }
                    return _menuItems;
                }
            }
        
            /// <summary>
            /// Distinct parent IDs in the order their first child was added; a submenu's index here
            /// becomes its number in the rendered element ids and in the client relation pairs.
            /// </summary>
            private ArrayList _itemsOrder;
            private ArrayList ItemsOrder
            {
                get
                {
                    if ( _itemsOrder == null )
                    {
                        _itemsOrder = new ArrayList();
                    }
                    return _itemsOrder;
                }
            }
        
            /// <summary>
            /// Items whose ParentID is null or empty, in insertion order; these form the top-level
            /// row, or the column in vertical mode.
            /// </summary>
            private ArrayList _parentItems;
            private ArrayList ParentMenuItems
            {
                get
                {
                    if ( _parentItems == null )
                    {
                        _parentItems = new ArrayList();
                    }
                    return _parentItems;
                }
            }
        
            /// <summary>
            /// Background Color for Menu Items.
            /// </summary>
            [ DefaultValue( "#586F9B" ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("Background Color for Menu Items.") ]        
            public string ColorBackground
            {
                get 
                {
                    object o = ViewState["ColorBackground"];
                    // The default is returned but not stored, so an unset color leaves ViewState
                    // untouched; the other color, font and SubMenuText getters follow the same
                    // pattern.
                    return ( o == null ? "#586F9B" : (string)o );
                }
                set 
                {
                    ViewState["ColorBackground"] = value; 
                }
            }
        
            /// <summary>
            /// Background Color for Menu Items when mouse over.
            /// </summary>
            [ DefaultValue( "#E4E9EF" ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("Background Color for Menu Items when mouse over.") ]
            public string ColorBackgroundOver
            {
                get 
                {
                    object o = ViewState["ColorBackgroundOver"];
                    return ( o == null ? "#E4E9EF" : (string)o );
                }
                set 
                {
                    ViewState["ColorBackgroundOver"] = value; 
                }
            }

            /// <summary>
            /// Font Color for Menu Items.
            /// </summary>
            [ DefaultValue( "#E4E9EF" ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("Font Color for Menu Items.") ]
            public string ColorFont
            {
                get 
                {
                    object o = ViewState["ColorFont"];
                    // The default pairs are crossed: the normal font color equals the hover
                    // background, and the hover font color equals the normal background.
                    return ( o == null ? "#E4E9EF" : (string)o );
                }
                set 
                {
                    ViewState["ColorFont"] = value; 
                }
            }

            /// <summary>
            /// Font Color for Menu Items when mouse over.
            /// </summary>
            [ DefaultValue( "#586F9B" ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("Font Color for Menu Items when mouse over.") ]
            public string ColorFontOver
            {
                get 
                {
                    object o = ViewState["ColorFontOver"];
                    return ( o == null ? "#586F9B" : (string)o );
                }
                set 
                {
                    ViewState["ColorFontOver"] = value; 
                }
            }

            /// <summary>
            /// Text Font for Menu Items.
            /// </summary>
            [ DefaultValue( "11px Verdana" ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("Text Font for Menu Items.") ]
            public string Font
            {
                get 
                {
                    object o = ViewState["Font"];
                    return ( o == null ? "11px Verdana" : (string)o );
                }
                set 
                {
                    ViewState["Font"] = value; 
                }
            }
        
            /// <summary>
            /// Text Font for Parent Items (optional)
            /// </summary>
            [ DefaultValue( "bold 11px Verdana" ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("Text Font for Parent Items (optional)") ]
            public string FontParent
            {
                get 
                {
                    object o = ViewState["FontParent"];
                    // When unset, the value derives from Font: the default "11px Verdana" gives
                    // "bold 11px Verdana", while "Bold 12px Arial" already contains "bold" after
                    // ToLower and is returned unchanged.
                    return ( o == null 
                            ? ( ( Font.ToLower().IndexOf("bold") != -1 ) ? "" : "bold " ) + Font
                            : (string)o );
                }
                set 
                {
                    ViewState["FontParent"] = value; 
                }
            }
        
            /// <summary>
            /// If TextMenu's parent items should be aligned vertically.
            /// </summary>
            [ DefaultValue( false ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("If TextMenu's parent items should be aligned vertically.") ]
            public bool Vertical
            {
                get 
                {
                    // Unlike the string getters, the boolean getters write their default into
                    // ViewState on first read, so after any read the key exists and later reads
                    // take the cast path.
                    object o = ViewState["Vertical"];
                    if ( o == null ) 
                    {
                        ViewState["Vertical"] = false;
                        return false;
                    }
                    return (bool)o;
                }
                set 
                {
                    ViewState["Vertical"] = value; 
                }
            }
        
            /// <summary>
            /// Text Font displayed for Menu Items with submenu.
            /// </summary>
            [ DefaultValue( ">" ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("Text Font displayed for Menu Items with submenu.") ]
            public string SubMenuText
            {
                get 
                {
                    object o = ViewState["SubMenuText"];
                    return ( o == null ? ">" : (string)o );
                }
                set 
                {
                    ViewState["SubMenuText"] = value; 
                }
            }        
        
            /// <summary>
            /// If TextMenu should AutoPosition if it would be shown outside of screen.
            /// </summary>
            [ DefaultValue( true ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("If TextMenu should AutoPosition if it would be shown outside of screen.") ]
            public bool AutoPosition
            {
                get 
                {
                    object o = ViewState["AutoPosition"];
                    if ( o == null ) 
                    {
                        // Defaults to true; it is the only boolean option here whose default is
                        // on.
                        ViewState["AutoPosition"] = true;
                        return true;
                    }
                    return (bool)o;
                }
                set 
                {
                    ViewState["AutoPosition"] = value; 
                }
            }
        
            /// <summary>
            /// If TextMenu should display from right to left.
            /// </summary>
            [ DefaultValue( false ) ]
            [ Category( "Styles" ) ]
            [ Bindable( true ) ]
            [ Description("If TextMenu should display from right to left.") ]
            public bool RightToLeft
            {
                get 
                {
                    object o = ViewState["RightToLeft"];
                    if ( o == null ) 
                    {
                        ViewState["RightToLeft"] = false;
                        return false;
                    }
                    return (bool)o;
                }
                set 
                {
                    ViewState["RightToLeft"] = value; 
                }
            }
        
            /// <summary>
            /// Whether to persist 'hover' style for the item in the main menu after some item 
            /// in submenu was clicked.
            /// </summary>
            [ DefaultValue( false ) ]
            [ Category( "Behavior" ) ]
            [ Bindable( true ) ]
            [ Description("Whether to persist 'hover' style for the item in the main menu after some item " +
                            "in submenu was clicked.") ]
            public bool PersistHoveredItem
            {
                get 
                {
                    object o = ViewState["PersistHoveredItem"];
                    if ( o == null ) 
                    {
                        ViewState["PersistHoveredItem"] = false;
                        return false;
                    }
                    return (bool)o;
                }
                set 
                {
                    ViewState["PersistHoveredItem"] = value; 
                }
            }
        
            /// <summary>
            /// Path to the folder containing the style.css file with menu classes.
            /// </summary>
            [ DefaultValue( "" ) ]
            [ Category( "Appearance" ) ]
            [ Bindable( true ) ]
            [ Editor( typeof( System.Web.UI.Design.UrlEditor ), typeof( UITypeEditor ) ) ]
            [ Description("Path to the folder containing the style.css file with menu classes.") ]
            public string StyleFolder
            {
                get 
                {
                    object o = ViewState["StyleFolder"];
                    // Empty means Render links the stylesheet embedded in the assembly; like the
                    // boolean options, the getter stores "" on first read.
                    if ( o == null ) 
                    {
                        ViewState["StyleFolder"] = "";
                        return "";
                    }
                    return (string)o;
                }
                set 
                {
                    ViewState["StyleFolder"] = value; 
                }
            }

        #endregion
    
        #region Methods
        
            /// <summary>
            /// Adds menu item to end of collection.
            /// </summary>
            /// <param name="parentId">String containing the ID of parent item.
            /// <b>NOTES:</b> <br>
            ///    1) Do not use "1" as ParentID; it's reserved for
            ///       TextMenu's parent items container</br>
            ///    2) Do not use reserved keyword "null" as ParentID;
            ///       it doesn't refer to Javascript "null"</br></param>
            /// <param name="id">String that is used for later reference to a particular menu item.
            /// <b>NOTES:</b><br>
            ///    1) No HTML-special characters are allowed, 
            ///       including spaces.</br>
            ///    2) ID value cannot be null and should be unique for each menu item.
            /// </param>
            /// <param name="innerHtml">String containing literal HTML text to display in menu item.</param>
            /// <example>
            /// <code>
            /// void Page_Load( object sender , System.EventArgs e )
            /// {
            ///     txt1.Add( <b>null</b> , "m1" , "item1" );
            /// }
            /// </code>
            /// <p>Example using <b>parentId=null</b> specifies that item will be
            /// a member of 1st level of menu depth.</p>
            /// </example>
            public void Add( string parentId , string id , string innerHtml  )
            {
                // An ID is required because it keys submenus, as a later item's ParentID, and
                // forms the tm_<id> element ids. A null or empty ID throws before anything is
                // stored, and uniqueness is not checked.
                if( id == null || id == string.Empty )
                {
                    throw new Exception( "Obout TextMenu AddItem: ID is not set." );
                }

                // No URL is given, so no "~" resolution happens in this overload.
                AddItem( new Item( parentId , id , innerHtml ) );
            }
        
            /// <summary>
            /// Adds menu item to end of collection.
            /// </summary>
            /// <param name="parentId">String containing the ID of parent item.
            /// <b>NOTES:</b> <br>
            ///    1) Do not use "1" as ParentID; it's reserved for
            ///       TextMenu's parent items container</br>
            ///    2) Do not use reserved keyword "null" as ParentID;
            ///       it doesn't refer to Javascript "null"</br></param>
            /// <param name="id">String that is used for later reference to a particular menu item.
            /// <b>NOTES:</b><br>
            ///    1) No HTML-special characters are allowed, 
            ///       including spaces.</br>
            ///    2) ID value cannot be null and should be unique for each menu item.
            /// </param>
            /// <param name="innerHtml">String containing literal HTML text to display in menu item.</param>
            /// <param name="url">String containing the URL address.</param>
            /// <example>
            /// <code>
            /// void Page_Load( object sender , System.EventArgs e )
            /// {
            ///     txt1.Add( <b>null</b> , "m1" , "item1" );
            /// }
            /// </code>
            /// <p>Example using <b>parentId=null</b> specifies that item will be
            /// a member of 1st level of menu depth.</p>
            /// </example>
            public void Add( string parentId , string id , string innerHtml , string url )
            {
                if( id == null || id == string.Empty )
                {
                    throw new Exception( "Obout TextMenu AddItem: ID is not set." );
                }
                
                string urlfinal = url;
                // Only URLs whose first character is "~" are resolved. For an application at /app,
                // "~/home.aspx" becomes "/app/home.aspx", while "page.aspx" or an absolute address
                // passes through unchanged. Null or empty URLs skip the check.
                if ( urlfinal != null && urlfinal.Length > 0 )
                {
                    if ( urlfinal.IndexOf("~") == 0 )
                    {
                        urlfinal = ResolveUrl( urlfinal );
                    }
                }
                
                AddItem( new Item( parentId , id , innerHtml , urlfinal ) );
            }
        
            /// <summary>
            /// Adds menu item to end of collection.
            /// </summary>
            /// <param name="parentId">String containing the ID of parent item.
            /// <b>NOTES:</b> <br>
            ///    1) Do not use "1" as ParentID; it's reserved for
            ///       TextMenu's parent items container</br>
            ///    2) Do not use reserved keyword "null" as ParentID;
            ///       it doesn't refer to Javascript "null"</br></param>
            /// <param name="id">String that is used for later reference to a particular menu item.
            /// <b>NOTES:</b><br>
            ///    1) No HTML-special characters are allowed, 
            ///       including spaces.</br>
            ///    2) ID value cannot be null and should be unique for each menu item.
            /// </param>
            /// <param name="innerHtml">String containing literal HTML text to display in menu item.</param>
            /// <param name="url">String containing the URL address.</param>
            /// <param name="urlTarget">String containing the URL target.</param>
            /// <example>
            /// <code>
            /// void Page_Load( object sender , System.EventArgs e )
            /// {
            ///     txt1.Add( <b>null</b> , "m1" , "item1" );
            /// }
            /// </code>
            /// <p>Example using <b>parentId=null</b> specifies that item will be
            /// a member of 1st level of menu depth.</p>
            /// </example>
            public void Add( string parentId , string id , string innerHtml , string url , string urlTarget )
            {
                if( id == null || id == string.Empty )
                {
                    throw new Exception( "Obout TextMenu AddItem: ID is not set." );
                }

                // Same resolution as the four-argument overload; urlTarget is passed on as given.
                string urlfinal = url;
                if ( urlfinal != null && urlfinal.Length > 0 )
                {
                    if ( urlfinal.IndexOf("~") == 0 )
                    {
                        urlfinal = ResolveUrl( urlfinal );
                    }
                }
                
                AddItem( new Item( parentId , id , innerHtml , urlfinal , urlTarget ) );
            }
        
            private void AddItem( Item mi )
            {
                // A null or empty ParentID puts the item on the top level. Any other value files
                // it under that parent's submenu, whether or not an item with that ID exists.
                if ( mi.ParentID == null || mi.ParentID == string.Empty )
                {
                    ParentMenuItems.Add( mi );
                }
                else
                {
                    // This is the first child for this parent, so its order is recorded and its
                    // list created. Add("a","a1",..), Add("b","b1",..), Add("a","a2",..) gives
                    // ItemsOrder ["a","b"] and MenuItems["a"] = a1, a2. Each ItemsOrder entry
                    // later gets its own submenu div, even if no top-level item has that ID.
                    if ( ( MenuItems[ mi.ParentID ] ) == null )
                    {
                        ItemsOrder.Add( mi.ParentID );
                        MenuItems[ mi.ParentID ] = new ArrayList();
                    }
            
                    ( (ArrayList) MenuItems[ mi.ParentID ] ).Add( mi );
                }
            }     

        #endregion
       
        #region Design-time methods

            /// <summary>
            /// Gets the TextMenu control version.
            /// </summary>
            [ Browsable( false ) ] 
            public string ComponentVersion
            {
                get 
                {
                    // Unlike script_version, the month is not padded: year 2011, month 3 and
                    // number 5 give "3.2011.3.5".
                    return "3." + Constants.version_year.ToString() + "." + Constants.version_month.ToString() + "." + Constants.version_number.ToString();                 
                }
            }
        #endregion

        #region Render

            /// <summary>
            /// OnPreRender runs for every TextMenu on the page before any of them renders, so the
            /// flag starts false in each request.
            /// </summary>
            protected override void OnPreRender(EventArgs e)
            {
                base.OnPreRender( e );
                // Render casts this value to bool, so it relies on this assignment having run
                // first in the same request.
                Page.Session[ "ob_tm_commonRendered" ] = false;
            }    
        
            protected override void Render(HtmlTextWriter writer)
            {
                try
                {
                    // Sets no-cache headers for the whole response. Any exception while setting
                    // them is swallowed, so the menu markup is still written.
                    Page.Response.CacheControl = "no-cache";
                    Page.Response.AddHeader( "Pragma" , "no-cache" );
                    Page.Response.Expires = -1;
                    Page.Response.Cache.SetAllowResponseInBrowserHistory( false );
                    Page.Response.Cache.SetCacheability( HttpCacheability.NoCache );
                }
                catch{}

                // Outer wrapper, closed at the very end of Render.
                writer.WriteLine( "<div style=\"height:100%;\">" );

                // Shared assets are written once per request: the first menu to reach this point
                // sets the flag to true, and later menus in the same request skip the block.
                if ( !( (bool) Page.Session[ "ob_tm_commonRendered" ] ) )
                {
                    // Only the menu that emitted the shared assets subscribes to Unload, which
                    // clears the session flag after the page finishes.
                    Page.Unload += new EventHandler( Page_Unload );
                    writer.Write( "<span style=\"display:none\">&nbsp;</span>" );

                    // A non-empty StyleFolder links style.css in that folder through ArrangePath;
                    // otherwise the stylesheet embedded as a web resource is linked.
                    if ( this.StyleFolder != string.Empty )
                    {
                        writer.WriteLine( "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + ArrangePath( this.StyleFolder , "style.css" ) + "\" />" );
                    }
                    else
                    {
                        string cssFile = Page.ClientScript.GetWebResourceUrl( this.GetType() , "DrameTec.TextMenu.Resources.style.css" );
                        writer.WriteLine( "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + cssFile + "\" />" );
                    }
                
                    string jsFile = Page.ClientScript.GetWebResourceUrl( this.GetType() , "DrameTec.TextMenu.Resources.script.min.js" );
                    ScriptManagerHelper smHelper = new ScriptManagerHelper(this);
                    // In a callback where the helper reports IsAjax, the script is registered as
                    // an include through the helper; otherwise a plain script tag is written
                    // inline.
                    if(smHelper.IsAjax && Page.IsCallback)
                    {
                        smHelper.RegisterClientScriptInclude(this, "mainScript", jsFile);
                    }
                    else 
                    {
                        writer.WriteLine( "<script language=\"JavaScript\" src=\"" + jsFile + "\"></script>" );
                    }

                    Page.Session[ "ob_tm_commonRendered" ] = true;
                }

                // jsString collects ["itemId","controlId"] pairs for the top-level items. menusRel
                // collects the relation pairs that end up in TM_menusRel_<ID>.
                StringBuilder jsString = new StringBuilder();
                StringBuilder menusRel = new StringBuilder();

                // Inline style shared by every top-level table, cell and link. With all defaults
                // it is "background-color:#586F9B;color:#E4E9EF;font:bold 11px Verdana;".
                // RightToLeft prepends direction and right alignment, Vertical appends a left or
                // right text-align, and empty values are left out.
                string fullCssStyle = ( this.RightToLeft ? "direction: rtl;text-align: right;" : "" ) +
                                        ( this.ColorBackground.Length > 0 ? "background-color:" + this.ColorBackground + ";" : "" ) +
                                        ( this.ColorFont.Length > 0 ? "color:" + this.ColorFont + ";" : "" ) +
                                        ( this.FontParent.Length > 0 ? "font:" + this.FontParent + ";" : "" ) +
                                         ( Vertical ? "text-align:" + ( RightToLeft ? "right" : "left" ) + ";" : "" );

                writer.Write("<div>");
                // Top-level container: horizontal mode keeps all items as cells of one row, and
                // vertical mode breaks rows between items.
                writer.Write("<table width=\"0\" height=\"0\" class=\"parentMenuContainer\" style=\"position:relative;left:0px;top:0px;\"><tbody><tr>");

                // i is reused by both loops below; parentIndex counts top-level items so the last
                // one can be recognised.
                int i = 0;
                int parentIndex = 0;
            
                foreach( Item mi in ParentMenuItems )
                {
                    // A fresh builder per top-level item, so each mouseover handler receives only
                    // the relations of its own item.
                    menusRel = new StringBuilder();
                
                    bool bolHaveChild = false;

                    // ItemsOrder holds each parent ID once, so at most one index matches. For
                    // control "menu1" and item "a" at index 0 this appends ['menu1_0','a'], and
                    // the match also adds the submenu indicator cell.
                    for ( i = 0 ; i < ItemsOrder.Count ; i++ )
                    {
                        if ( ItemsOrder[i].ToString() == mi.ID ) 
                        { 
                            menusRel.Append( (( menusRel.Length > 0 )?",":"")+"['"+this.ID+"_"+i+"','"+ItemsOrder[i].ToString()+"']" );
                            bolHaveChild = true;
                        }
                    }

                    // Each top-level item is a small table whose mouseover calls
                    // TM_InitSingleStartElem with the item ID, the control ID and its relation
                    // list. The content cell wraps the raw InnerHtml in a link only when Url is
                    // non-empty, adding target when UrlTarget is non-empty. A cell with
                    // SubMenuText appears only for items that have children.
                    writer.Write(
                        "<td>" +
                        "<table " +
                            "class=\"parentMenuItem\" " +
                            "onmouseover=\"TM_InitSingleStartElem(event, this, '" + mi.ID + "', '" + this.ID + "', [" + menusRel + "])\" " +
                            "id=\"tm_" + mi.ID + "\" " +
                            "style=\"" + fullCssStyle + "\">" +
                        "<tbody>" +
                             "<tr>" +
                                "<td unselectable=\"on\" colspan=\"2\" id=\"tm_contentCell\" style=\"" + fullCssStyle + "\">" + 
                                    ( ( mi.Url.Length > 0 ) ? ( "<a href=\"" + mi.Url + "\"" + ( mi.UrlTarget.Length > 0 ? " target=\"" + mi.UrlTarget + "\"" : "" ) + "style=\"" + fullCssStyle + "\">" ) : "" ) +
                                    mi.InnerHtml +
                                    ( ( mi.Url.Length > 0 ) ? "</a>" : "" ) +
                                "</td>" + 
                        ( bolHaveChild ? ( "<td unselectable=\"on\" id=\"tm_submenuCell\" nowrap=\"true\">" + this.SubMenuText + "</td>" ) : "" ) + 
                            "</tr>" +
                        "</tbody>" +
                        "</table>" +
                        "</td>"
                    );

                    // In vertical mode, rows are closed after every item except the last, so three
                    // items produce breaks after the first and second only and no empty trailing
                    // row.
                    if( Vertical && ( parentIndex + 1 ) < ParentMenuItems.Count )
                    {
                        writer.Write( "</tr><tr>" );
                    }

                    // Entries look like ["a","menu1"], separated by commas.
                    jsString.Append( (( jsString.Length > 0 )?",":"")+"[\"" + mi.ID + "\",\"" + this.ID + "\"]" );
                    parentIndex++;
                }

                writer.Write("</tr></tbody></table>");
                writer.Write("</div>");

                // One hidden container per submenu, numbered by its ItemsOrder index, so
                // tm_Menu_menu1_0 matches the 'menu1_0' relation emitted above.
                for ( i = 0 ; i < ItemsOrder.Count ; i++ )
                {
                    string userAgent = ""; 

                    if ( Page.Request.UserAgent != null )
                    {
                        userAgent = Page.Request.UserAgent.ToLower();
                    }
                    // The iframe underlay is written only when the lowered user agent contains
                    // "msie" and not "opera". A missing user agent counts as empty and gets no
                    // iframe, while the div underlay below is written for every browser.
                    if ( ( userAgent.IndexOf( "msie" ) != -1 ) && ( userAgent.IndexOf( "opera" ) == -1 ) )
                    {
                        writer.Write( "<iframe id=\"tm_Menu_" + this.ID + "_" + i + "__iframe\" src=\"javascript:false;\" frameBorder=\"0\" class=\"menuContainerIframeUnderlay\" style=\"display:none;\"></iframe>" );
                    }                

                    writer.Write( "<div id=\"tm_Menu_" + this.ID + "_" + i + "__underlay\" class=\"menuContainerIframeUnderlay\" style=\"display:none;\"></div>" );
                    writer.Write( "<div class=\"menuContainerDiv\" id=\"tm_Menu_" + this.ID + "_" + i + "\">" );
                    writer.Write( "<table class=\"menuContainer\"><tbody>" );

                    // AddItem creates the MenuItems list together with each ItemsOrder entry, so
                    // this lookup finds a list for every index.
                    foreach ( Item mi in (ArrayList) MenuItems[ ItemsOrder[ i ].ToString() ] )
                    {
                        writer.Write("<tr><td unselectable=\"on\">");
                        // Submenu items get no inline colors or fonts, only direction when
                        // RightToLeft is set; otherwise their look depends on the menuItem class.
                        writer.Write( "<table class=\"menuItem\" id=\"tm_" + mi.ID + "\"" + ( RightToLeft ? "style=\"direction: rtl;\"" : "" ) + "><tbody><tr><td colspan=\"2\" unselectable=\"on\" id=\"tm_contentCell\">" +
                                ( ( mi.Url.Length > 0 ) ? ( "<a href=\"" + mi.Url + "\"" + ( mi.UrlTarget.Length > 0 ? " target=\"" + mi.UrlTarget + "\"" : "" ) + ">" ) : "" ) +
                        mi.InnerHtml +
                        ( ( mi.Url.Length > 0 ) ? "</a>" : "" ) +
                        "</td></tr></tbody></table>" );
                        writer.Write("</td></tr>");
                    }

                    writer.Write("</tbody></table>");            
                    writer.Write("</div>");

                    // menusRel is still the builder from the last top-level item, or the empty
                    // initial one if there were none. One pair such as ["menu1_0","a"] is appended
                    // for every submenu, after that item's own entries.
                    menusRel.Append( ( menusRel.Length > 0 ? "," : "" ) + 
                    "[\"" + this.ID + "_" + i + "\",\"" + ItemsOrder[i].ToString() + "\"]" ); 
                }   
            
                // Without the helper's IsAjax, the configuration is written as an inline script
                // block right after the markup; otherwise the same text is registered as a startup
                // script.
                if ( !new ScriptManagerHelper(this).IsAjax )
                {
                    writer.Write( "<script language=\"javascript\">" );    
                    StringWriter wrtr = new StringWriter();
                    HtmlTextWriter htmlwrtr = new HtmlTextWriter( wrtr );

                    // Per-control globals use the window.tm_<ID>_ prefix so several menus on one
                    // page keep separate settings. StyleFolder gains a trailing slash when it is
                    // non-empty and lacks one, so "styles" becomes "styles/".
                    htmlwrtr.Write( "window.tm_" + this.ID + "_StyleFolder=\"" + StyleFolder + ( !StyleFolder.EndsWith("/") && StyleFolder.Length > 0 ? "/" : "" ) + "\";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_AlignMode=\"" + ( Vertical ? "vertical" : "horizontal" ) + "\";" );

                    // Six style values in fixed order: background, font color, font, parent font,
                    // hover background and hover font color. Double quotes are escaped in each one
                    // so it stays inside its JavaScript string literal.
                    htmlwrtr.Write( "window.tm_" + this.ID + "_menuCssStyles=[\"" + 
                        ColorBackground.Replace("\"","\\\"") + "\",\"" + 
                        ColorFont.Replace("\"","\\\"") + "\",\"" + 
                        Font.Replace("\"","\\\"") + "\",\"" + 
                        FontParent.Replace("\"","\\\"") + "\",\"" + 
                        ColorBackgroundOver.Replace("\"","\\\"") + "\",\"" + 
                        ColorFontOver.Replace("\"","\\\"") + 
                        "\"];" );
                
                    // bool.ToString gives "True" or "False"; lowering them produces valid
                    // JavaScript literals.
                    htmlwrtr.Write( "window.tm_" + this.ID + "_AutoPosition=" + this.AutoPosition.ToString().ToLower() + ";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_RightToLeft=" + this.RightToLeft.ToString().ToLower() + ";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_SubMenuText=\"" + this.SubMenuText.Replace("\"","\\\"") + "\";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_PersistHoveredItem=" + this.PersistHoveredItem.ToString().ToLower() + ";" );
                
                    // Written after the submenu loop, so it includes every submenu pair appended
                    // there.
                    htmlwrtr.Write( "var TM_menusRel_" + this.ID + " = [" + menusRel + "];" );

                    // Called last, after every window.tm_<ID>_ value and the relation array have
                    // been assigned.
                    htmlwrtr.Write( "TM_InitMenu()" );
                    htmlwrtr.Flush();
                    // The script text is built in a separate StringWriter and then copied into the
                    // output in one write.
                    writer.Write( wrtr.GetStringBuilder().ToString() );        
                    writer.Write( "</script>" );
                }
                else 
                {
                    // This must produce the same configuration as the inline branch above.
                    // Changing one branch without the other makes AJAX and non-AJAX pages differ.
                    StringWriter wrtr = new StringWriter();
                    HtmlTextWriter htmlwrtr = new HtmlTextWriter( wrtr );

                    htmlwrtr.Write( "window.tm_" + this.ID + "_StyleFolder=\"" + StyleFolder + ( !StyleFolder.EndsWith("/") && StyleFolder.Length > 0 ? "/" : "" ) + "\";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_AlignMode=\"" + ( Vertical ? "vertical" : "horizontal" ) + "\";" );

                    htmlwrtr.Write( "window.tm_" + this.ID + "_menuCssStyles=[\"" + 
                        ColorBackground.Replace("\"","\\\"") + "\",\"" + 
                        ColorFont.Replace("\"","\\\"") + "\",\"" + 
                        Font.Replace("\"","\\\"") + "\",\"" + 
                        FontParent.Replace("\"","\\\"") + "\",\"" + 
                        ColorBackgroundOver.Replace("\"","\\\"") + "\",\"" + 
                        ColorFontOver.Replace("\"","\\\"") + 
                        "\"];" );
                
                    htmlwrtr.Write( "window.tm_" + this.ID + "_AutoPosition=" + this.AutoPosition.ToString().ToLower() + ";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_RightToLeft=" + this.RightToLeft.ToString().ToLower() + ";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_SubMenuText=\"" + this.SubMenuText.Replace("\"","\\\"") + "\";" );
                    htmlwrtr.Write( "window.tm_" + this.ID + "_PersistHoveredItem=" + this.PersistHoveredItem.ToString().ToLower() + ";" );
                
                    htmlwrtr.Write( "var TM_menusRel_" + this.ID + " = [" + menusRel + "];" );

                    // Unlike the inline branch, this one ends with a semicolon and a newline.
                    htmlwrtr.Write( "TM_InitMenu();\n" );

                    htmlwrtr.Flush();
                    // Registered under "TMScript" + ID, so each menu instance on the page gets its
                    // own key.
                    new ScriptManagerHelper(this).RegisterStartupScript(this, "TMScript"+ID, wrtr.GetStringBuilder().ToString(), true); 
                } 

                writer.WriteLine();
                writer.WriteLine();
                // Writes an HTML comment carrying ComponentVersion into the page.
                writer.WriteLine("<!--   obrazo version " + ComponentVersion + "   http://www.vendor.example   -->");

                writer.WriteLine();
                writer.WriteLine();
                // Closes the wrapper div opened at the start of Render.
                writer.WriteLine( "</div>" );
            }
   
            /// <summary>
            /// Path.Combine may join with a backslash, so "~/styles" and "style.css" become
            /// "~/styles\style.css", then "~/styles/style.css", and finally, for an application at
            /// /app, "/app/styles/style.css".
            /// </summary>
            private string ArrangePath( string prefix , string file )
            {
                string path = System.IO.Path.Combine( prefix , file );  
                path = path.Replace( "\\" , "/" );
                path = ResolveUrl( path );
                return path;
            }

        #endregion
    
        /// <summary>
        /// Sets the flag to null at page unload. In the next request, OnPreRender sets it to false
        /// again before Render casts it.
        /// </summary>
        private void Page_Unload( object sender , EventArgs e )
        {
            Page.Session[ "ob_tm_commonRendered" ] = null;
        }
    }
}
