<%@ Page Language="C#" %>
<script runat="server">
    void Page_Load( object sender , EventArgs e )
    {
        // An item added in code, beside those declared below.
        MainMenu.Add( "products" , "support" , "Support" , "~/Default.aspx?page=support" );
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>TextMenu example</title>
</head>
<body>
    <form runat="server">
        <tm:TextMenu ID="MainMenu" runat="server">
            <tm:Item ID="home" InnerHtml="Home" Url="~/Default.aspx" />
            <tm:Item ID="products" InnerHtml="Products" />
            <tm:Item ParentID="products" ID="tools" InnerHtml="Tools" />
            <tm:Item ParentID="tools" ID="hammer" InnerHtml="Hammer" Url="~/Default.aspx?page=hammer" />
            <tm:Item ParentID="tools" ID="saw" InnerHtml="Saw" Url="https://example.org/saw" UrlTarget="_blank" />
            <tm:Item ID="about" InnerHtml="About" />
        </tm:TextMenu>

        <p>A vertical menu, right to left:</p>
        <div style="margin-left: 300px; width: 120px;">
            <tm:TextMenu ID="SideMenu" runat="server" Vertical="true" RightToLeft="true">
                <tm:Item ID="news" InnerHtml="News" />
                <tm:Item ParentID="news" ID="latest" InnerHtml="Latest" Url="~/Default.aspx?page=latest" />
                <tm:Item ID="contact" InnerHtml="Contact" />
            </tm:TextMenu>
        </div>
    </form>
</body>
</html>
