/*
 * xUnit tests of the TextMenu control, sharing one Site through IClassFixture, so all tests
 * request pages from the same hosted application. Most tests write a page under a distinct file
 * name, fetch its rendered HTML and assert on exact substrings of the item markup and the
 * generated init script. One test follows the embedded resource links to WebResource.axd and
 * checks the content types served. Two tests use TextMenu directly without a page.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace DrameTec.TextMenu.Tests
{
    public class TextMenuTests : IClassFixture<Site>
    {
        private readonly Site site;

        public TextMenuTests( Site site )
        {
            this.site = site;
        }

        /// <summary>
        /// Regex.Escape makes the text match literally; the result counts its non-overlapping
        /// occurrences.
        /// </summary>
        private static int Count( string html , string text )
        {
            return Regex.Matches( html , Regex.Escape( text ) ).Count;
        }

        [ Fact ]
        public void MarkupAndCodeItemsRenderAsNestedMenu()
        {
            // Page_Load adds m2a before its parent m2 exists, and passes null and "" as parents to
            // check that both mean a first-level item; the markup adds a three-level chain m1,
            // m1a, m1a1.
            string html = site.Page( "items.aspx" ,
                "<script runat=\"server\">\n" +
                "void Page_Load( object sender , EventArgs e ) {\n" +
                "  Menu1.Add( \"m2\" , \"m2a\" , \"Early child\" );\n" +
                "  Menu1.Add( null , \"m2\" , \"Products\" , \"~/products.aspx\" , \"_blank\" );\n" +
                "  Menu1.Add( \"\" , \"m3\" , \"Plain\" );\n" +
                "}\n" +
                "</script>\n" +
                "<html><body><form runat=\"server\">\n" +
                "<tm:TextMenu ID=\"Menu1\" runat=\"server\">\n" +
                "  <tm:Item ID=\"m1\" InnerHtml=\"Home\" Url=\"~/home.aspx\" />\n" +
                "  <tm:Item ParentID=\"m1\" ID=\"m1a\" InnerHtml=\"About\" />\n" +
                "  <tm:Item ParentID=\"m1a\" ID=\"m1a1\" InnerHtml=\"Team\" Url=\"team.aspx\" UrlTarget=\"_top\" />\n" +
                "</tm:TextMenu>\n" +
                "</form></body></html>" );

            // Code items come first: Page_Load runs before the markup items are replayed.
            Assert.Contains( "onmouseover=\"TM_InitSingleStartElem(event, this, 'm2', 'Menu1', [['Menu1_0','m2']])\" id=\"tm_m2\"" , html );
            // m3 has no children, so its relation list is empty.
            Assert.Contains( "onmouseover=\"TM_InitSingleStartElem(event, this, 'm3', 'Menu1', [])\" id=\"tm_m3\"" , html );
            Assert.Contains( "onmouseover=\"TM_InitSingleStartElem(event, this, 'm1', 'Menu1', [['Menu1_1','m1']])\" id=\"tm_m1\"" , html );
            // Expected first-level order: m2, m3, m1.
            Assert.True( html.IndexOf( "id=\"tm_m2\"" ) < html.IndexOf( "id=\"tm_m3\"" ) && html.IndexOf( "id=\"tm_m3\"" ) < html.IndexOf( "id=\"tm_m1\"" ) );

            // "~/products.aspx" is resolved against the application path, while the relative
            // "team.aspx" below stays as written.
            Assert.Contains( "<a href=\"/app/products.aspx\" target=\"_blank\"" , html );
            Assert.Contains( "<a href=\"/app/home.aspx\"style=" , html );
            // An item without a Url puts its text straight into the content cell with the default
            // colors, and colspan 2 since it has no submenu cell.
            Assert.Contains( "<td unselectable=\"on\" colspan=\"2\" id=\"tm_contentCell\" style=\"background-color:#586F9B;color:#E4E9EF;font:bold 11px Verdana;\">Plain</td></tr>" , html );
            // Exactly two cells carry this markup with the default ">" marker.
            Assert.Equal( 2 , Count( html , "id=\"tm_submenuCell\" nowrap=\"true\">></td>" ) );

            // Submenu containers are numbered per menu: Menu1_0 holds m2a, Menu1_1 holds m1a and
            // Menu1_2 holds m1a1, matching the pairs in the relation array below.
            Assert.Contains( "<div class=\"menuContainerDiv\" id=\"tm_Menu_Menu1_0\"><table class=\"menuContainer\"><tbody><tr><td unselectable=\"on\"><table class=\"menuItem\" id=\"tm_m2a\">" , html );
            Assert.Contains( "<div class=\"menuContainerDiv\" id=\"tm_Menu_Menu1_1\"><table class=\"menuContainer\"><tbody><tr><td unselectable=\"on\"><table class=\"menuItem\" id=\"tm_m1a\">" , html );
            Assert.Contains( "<div class=\"menuContainerDiv\" id=\"tm_Menu_Menu1_2\"><table class=\"menuContainer\"><tbody><tr><td unselectable=\"on\"><table class=\"menuItem\" id=\"tm_m1a1\">" +
                "<tbody><tr><td colspan=\"2\" unselectable=\"on\" id=\"tm_contentCell\"><a href=\"team.aspx\" target=\"_top\">Team</a>" , html );
            Assert.Contains( "id=\"tm_contentCell\">About</td></tr></tbody></table>" , html );
            // Checked here only for Menu1_2, the deepest container.
            Assert.Contains( "<div id=\"tm_Menu_Menu1_2__underlay\" class=\"menuContainerIframeUnderlay\" style=\"display:none;\"></div>" , html );

            // The array pairs each container with its parent item; the assertion pins the exact
            // output, including the leading single-quoted pair.
            Assert.Contains( "var TM_menusRel_Menu1 = [['Menu1_1','m1'],[\"Menu1_0\",\"m2\"],[\"Menu1_1\",\"m1\"],[\"Menu1_2\",\"m1a\"]];TM_InitMenu()</script>" , html );
        }

        [ Fact ]
        public void AddWithoutIdThrows()
        {
            TextMenu menu = new TextMenu();
            // Assert.Throws needs the exact type Exception; a null or empty ID fails in each of
            // the three Add overloads.
            Assert.EndsWith( " TextMenu AddItem: ID is not set." , Assert.Throws<Exception>( () => menu.Add( null , "" , "a" ) ).Message );
            Assert.Throws<Exception>( () => menu.Add( null , null , "a" , "b.aspx" ) );
            Assert.Throws<Exception>( () => menu.Add( null , "" , "a" , "b.aspx" , "_top" ) );
        }

        [ Fact ]
        public void AppearancePropertiesReachStylesAndSettings()
        {
            // Styled sets every appearance property, Plain clears ColorBackground and FontParent,
            // and Derived sets only Font.
            string html = site.Page( "appearance.aspx" ,
                "<html><body><form runat=\"server\">\n" +
                "<tm:TextMenu ID=\"Styled\" runat=\"server\" ColorBackground=\"red\" ColorBackgroundOver=\"blue\" ColorFont=\"white\"" +
                " ColorFontOver=\"black\" Font=\"12px Arial\" Vertical=\"true\" RightToLeft=\"true\" SubMenuText=\"&quot;+\"" +
                " AutoPosition=\"false\" PersistHoveredItem=\"true\">\n" +
                "  <tm:Item ID=\"a\" InnerHtml=\"A\" />\n" +
                "  <tm:Item ID=\"b\" InnerHtml=\"B\" />\n" +
                "  <tm:Item ParentID=\"a\" ID=\"a1\" InnerHtml=\"A1\" />\n" +
                "</tm:TextMenu>\n" +
                "<tm:TextMenu ID=\"Plain\" runat=\"server\" ColorBackground=\"\" Font=\"Bold 10px Arial\" FontParent=\"\">\n" +
                "  <tm:Item ID=\"p\" InnerHtml=\"P\" />\n" +
                "</tm:TextMenu>\n" +
                "<tm:TextMenu ID=\"Derived\" runat=\"server\" Font=\"Bold 10px Arial\">\n" +
                "  <tm:Item ID=\"d\" InnerHtml=\"D\" />\n" +
                "</tm:TextMenu>\n" +
                "</form></body></html>" );

            // With RightToLeft the direction and alignment come first; the parent font "bold 12px
            // Arial" is derived from Font="12px Arial".
            string style = "style=\"direction: rtl;text-align: right;background-color:red;color:white;font:bold 12px Arial;text-align:right;\"";
            Assert.Contains( "id=\"tm_a\" " + style , html );
            // The parser turns &quot;+ into "+, which is written raw into the cell and escaped as
            // \" in the script below.
            Assert.Contains( "id=\"tm_submenuCell\" nowrap=\"true\">\"+</td></tr></tbody></table></td></tr><tr><td><table class=\"parentMenuItem\"" , html );
            Assert.Contains( "id=\"tm_b\" " + style + "><tbody><tr><td unselectable=\"on\" colspan=\"2\" id=\"tm_contentCell\" " + style + ">B</td></tr></tbody></table></td></tr></tbody></table>" , html );
            // Submenu items get only the direction, none of the color or font declarations.
            Assert.Contains( "<table class=\"menuItem\" id=\"tm_a1\"style=\"direction: rtl;\">" , html );
            // menuCssStyles order: background, font color, font, parent font, hover background,
            // hover font color.
            Assert.Contains( "window.tm_Styled_AlignMode=\"vertical\";" +
                "window.tm_Styled_menuCssStyles=[\"red\",\"white\",\"12px Arial\",\"bold 12px Arial\",\"blue\",\"black\"];" +
                "window.tm_Styled_AutoPosition=false;window.tm_Styled_RightToLeft=true;" +
                "window.tm_Styled_SubMenuText=\"\\\"+\";window.tm_Styled_PersistHoveredItem=true;" , html );

            // Clearing ColorBackground and FontParent drops those declarations, leaving only the
            // color.
            Assert.Contains( "id=\"tm_p\" style=\"color:#E4E9EF;\"" , html );
            // A Font that already starts with Bold is used unchanged as the parent font.
            Assert.Contains( "id=\"tm_d\" style=\"background-color:#586F9B;color:#E4E9EF;font:Bold 10px Arial;\"" , html );
            // Defaults: horizontal, AutoPosition true, RightToLeft false, ">" as submenu text; the
            // default hover colors are the normal colors swapped.
            Assert.Contains( "window.tm_Plain_AlignMode=\"horizontal\";window.tm_Plain_menuCssStyles=[\"\",\"#E4E9EF\",\"Bold 10px Arial\",\"\",\"#E4E9EF\",\"#586F9B\"];" +
                "window.tm_Plain_AutoPosition=true;window.tm_Plain_RightToLeft=false;window.tm_Plain_SubMenuText=\">\";window.tm_Plain_PersistHoveredItem=false;" , html );
        }

        [ Fact ]
        public void IncludesAreWrittenOncePerPageAndServed()
        {
            string html = site.Page( "two.aspx" ,
                "<html><body><form runat=\"server\">\n" +
                "<tm:TextMenu ID=\"First\" runat=\"server\"><tm:Item ID=\"f\" InnerHtml=\"F\" /></tm:TextMenu>\n" +
                "<tm:TextMenu ID=\"Second\" runat=\"server\"><tm:Item ID=\"s\" InnerHtml=\"S\" /></tm:TextMenu>\n" +
                "</form></body></html>" );
            // Two menus on one page still give one stylesheet link and one script include.
            Assert.Equal( 1 , Count( html , "<link rel=\"stylesheet\" type=\"text/css\" href=\"/app/WebResource.axd?d=" ) );
            Assert.Equal( 1 , Count( html , "<script language=\"JavaScript\" src=\"/app/WebResource.axd?d=" ) );
            Assert.Contains( "TM_menusRel_First" , html );
            Assert.Contains( "TM_menusRel_Second" , html );

            string contentType;
            // The query string is taken from the rendered link and requested from the handler; the
            // content type comes from the WebResource attribute.
            string css = site.Get( "WebResource.axd" , Regex.Match( html , "href=\"/app/WebResource.axd\\?([^\"]+)\"" ).Groups[ 1 ].Value , out contentType );
            Assert.Equal( "text/css" , contentType );
            Assert.Contains( ".menuContainerDiv {" , css );
            string script = site.Get( "WebResource.axd" , Regex.Match( html , "src=\"/app/WebResource.axd\\?([^\"]+)\"" ).Groups[ 1 ].Value , out contentType );
            Assert.Equal( "text/javascript" , contentType );
            Assert.Contains( "function TM_InitSingleStartElem( event , elem , itemId , menuId , rels )" , script );

            html = site.Page( "folder.aspx" ,
                "<html><body><form runat=\"server\">\n" +
                "<tm:TextMenu ID=\"Menu1\" runat=\"server\" StyleFolder=\"~/menus\"><tm:Item ID=\"f\" InnerHtml=\"F\" /></tm:TextMenu>\n" +
                "</form></body></html>" );
            // StyleFolder replaces the embedded stylesheet with the folder's style.css, so the one
            // remaining WebResource.axd reference is the script.
            Assert.Contains( "<link rel=\"stylesheet\" type=\"text/css\" href=\"/app/menus/style.css\" />" , html );
            Assert.Contains( "window.tm_Menu1_StyleFolder=\"~/menus/\";" , html );
            Assert.Equal( 1 , Count( html , "WebResource.axd" ) );
        }

        [ Fact ]
        public void ScriptManagerGetsTheInitScript()
        {
            string html = site.Page( "ajax.aspx" ,
                "<html><body><form runat=\"server\">\n" +
                "<asp:ScriptManager ID=\"Manager\" runat=\"server\" />\n" +
                "<tm:TextMenu ID=\"Menu1\" runat=\"server\"><tm:Item ID=\"f\" InnerHtml=\"F\" /></tm:TextMenu>\n" +
                "</form></body></html>" );
            // With a ScriptManager on the page, the init script is registered through it and comes
            // out in a CDATA-wrapped text/javascript block instead of the plain tag.
            Assert.DoesNotContain( "<script language=\"javascript\">" , html );
            Assert.Matches( "<script type=\"text/javascript\">//<!\\[CDATA\\[[^<]*window.tm_Menu1_StyleFolder=\"\";[^<]*var TM_menusRel_Menu1 = \\[\\];TM_InitMenu\\(\\);\\s*//\\]\\]></script>" , html );
            // The script include is still written as a plain tag.
            Assert.Contains( "<script language=\"JavaScript\" src=\"/app/WebResource.axd?d=" , html );
        }

        [ Fact ]
        public void ComponentVersionHasFourParts()
        {
            // Expects four dot-separated parts: 3, a year 20xx, a month from 1 to 12, and a
            // release number.
            Assert.Matches( "^3\\.20\\d\\d\\.([1-9]|1[0-2])\\.\\d+$" , new TextMenu().ComponentVersion );
        }
    }
}
