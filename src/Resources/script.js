/*
    TextMenu client script, served as DrameTec.TextMenu.Resources.script.min.js.
    Prepares the menus that TextMenu.Render writes, from their window.tm_<ID>_* settings and
    TM_menusRel_<ID> pairs [suffix, itemId] (container tm_Menu_<suffix> is the submenu of item
    tm_<itemId>), and opens, places and closes their submenus.
*/

var TM_menus = {};

// Called after each menu's markup and settings: prepares every menu not prepared yet.
function TM_InitMenu()
{
    for ( var name in window )
    {
        if ( name.indexOf( "TM_menusRel_" ) == 0 )
        {
            TM_GetMenu( name.substring( "TM_menusRel_".length ) );
        }
    }
}

// Called on mouseover of a first-level item: shows it hovered and opens its submenu.
function TM_InitSingleStartElem( event , elem , itemId , menuId , rels )
{
    var menu = TM_GetMenu( menuId );
    TM_AddRels( menu , rels );
    if ( !elem.tm_ready )
    {
        elem.tm_ready = true;
        elem.onmouseout = function() { TM_Out( menu ); };
    }
    TM_Over( menu , elem );
}

function TM_GetMenu( menuId )
{
    var menu = TM_menus[ menuId ];
    if ( !menu )
    {
        menu = TM_menus[ menuId ] = {
            id: menuId,
            styles: window[ "tm_" + menuId + "_menuCssStyles" ],
            submenus: {},   // item ID -> its submenu container
            parents: {},    // container ID -> the item it belongs to
            open: [],       // hovered items, first-level item first
            persisted: null,
            timer: null
        };
        TM_AddRels( menu , window[ "TM_menusRel_" + menuId ] || [] );
    }
    return menu;
}

function TM_Setting( menu , name )
{
    return window[ "tm_" + menu.id + "_" + name ];
}

function TM_AddRels( menu , rels )
{
    for ( var i = 0 ; i < rels.length ; i++ )
    {
        var container = document.getElementById( "tm_Menu_" + rels[ i ][ 0 ] );
        if ( container )
        {
            menu.submenus[ rels[ i ][ 1 ] ] = container;
            menu.parents[ container.id ] = document.getElementById( "tm_" + rels[ i ][ 1 ] );
        }
    }
    // A second pass, so that every item with a submenu is known when the containers are prepared.
    for ( var j = 0 ; j < rels.length ; j++ )
    {
        if ( menu.submenus[ rels[ j ][ 1 ] ] )
        {
            TM_PrepareContainer( menu , menu.submenus[ rels[ j ][ 1 ] ] );
        }
    }
}

function TM_PrepareContainer( menu , container )
{
    if ( container.tm_ready )
    {
        return;
    }
    container.tm_ready = true;

    var tables = container.getElementsByTagName( "table" );
    for ( var i = 0 ; i < tables.length ; i++ )
    {
        var item = tables[ i ];
        if ( item.className != "menuItem" )
        {
            continue;
        }
        TM_Paint( item , menu.styles[ 0 ] , menu.styles[ 1 ] , menu.styles[ 2 ] );
        if ( menu.submenus[ item.id.substring( 3 ) ] )
        {
            var cell = item.rows[ 0 ].insertCell( -1 );
            cell.noWrap = true;
            cell.innerHTML = TM_Setting( menu , "SubMenuText" );
        }
    }

    container.onmouseover = function( e ) { TM_Over( menu , TM_Target( e || window.event ) ); };
    container.onmouseout = function() { TM_Out( menu ); };
    container.onclick = function( e )
    {
        var chain = TM_Chain( menu , TM_Target( e || window.event ) );
        if ( TM_Setting( menu , "PersistHoveredItem" ) && chain.length > 1 )
        {
            var old = menu.persisted;
            menu.persisted = chain[ 0 ];
            if ( old && old != chain[ 0 ] )
            {
                TM_Paint( old , menu.styles[ 0 ] , menu.styles[ 1 ] );
            }
        }
    };
}

// The item or submenu container that an event happened in.
function TM_Target( e )
{
    var node = e.target || e.srcElement;
    while ( node && node.className != "menuItem" && node.className != "parentMenuItem" && node.className != "menuContainerDiv" )
    {
        node = node.parentNode;
    }
    return node;
}

// The hovered items from the first level down to the given item or container.
function TM_Chain( menu , node )
{
    var chain = [];
    while ( node )
    {
        if ( node.className != "menuContainerDiv" )
        {
            chain.unshift( node );
            node = node.parentNode;
            while ( node && node.className != "menuContainerDiv" )
            {
                node = node.parentNode;
            }
        }
        if ( node )
        {
            node = menu.parents[ node.id ];
        }
    }
    return chain;
}

function TM_Over( menu , node )
{
    clearTimeout( menu.timer );
    TM_Show( menu , TM_Chain( menu , node ) );
}

function TM_Out( menu )
{
    clearTimeout( menu.timer );
    menu.timer = setTimeout( function() { TM_Show( menu , [] ); } , 400 );
}

// Closes the open submenus of items that are not in the chain and opens those of the chain.
function TM_Show( menu , chain )
{
    for ( var i = menu.open.length - 1 ; i >= 0 ; i-- )
    {
        var item = menu.open[ i ];
        if ( chain.indexOf( item ) == -1 )
        {
            var open = menu.submenus[ item.id.substring( 3 ) ];
            if ( open )
            {
                TM_Display( open , "none" );
            }
            if ( item != menu.persisted )
            {
                TM_Paint( item , menu.styles[ 0 ] , menu.styles[ 1 ] );
            }
        }
    }
    menu.open = chain;
    for ( var j = 0 ; j < chain.length ; j++ )
    {
        TM_Paint( chain[ j ] , menu.styles[ 4 ] , menu.styles[ 5 ] );
        var submenu = menu.submenus[ chain[ j ].id.substring( 3 ) ];
        if ( submenu && submenu.style.display != "block" )
        {
            TM_Place( menu , chain[ j ] , submenu );
        }
    }
}

// Opens a submenu below a first-level item of a horizontal menu, else beside its item; to the
// left with RightToLeft.
function TM_Place( menu , item , submenu )
{
    TM_Display( submenu , "block" );
    var rtl = TM_Setting( menu , "RightToLeft" );
    var box = item.getBoundingClientRect();
    var x , y;
    if ( item.className == "parentMenuItem" && TM_Setting( menu , "AlignMode" ) == "horizontal" )
    {
        x = rtl ? box.right - submenu.offsetWidth : box.left;
        y = box.bottom;
    }
    else
    {
        x = rtl ? box.left - submenu.offsetWidth : box.right;
        y = box.top;
    }
    if ( TM_Setting( menu , "AutoPosition" ) )
    {
        var view = document.compatMode == "BackCompat" ? document.body : document.documentElement;
        x = Math.max( 0 , Math.min( x , view.clientWidth - submenu.offsetWidth ) );
        y = Math.max( 0 , Math.min( y , view.clientHeight - submenu.offsetHeight ) );
    }

    // From window coordinates to those of the element the submenu is positioned in.
    var origin = submenu.offsetParent;
    if ( origin && window.getComputedStyle( origin ).position != "static" )
    {
        var originBox = origin.getBoundingClientRect();
        x -= originBox.left + origin.clientLeft;
        y -= originBox.top + origin.clientTop;
    }
    else
    {
        x += window.pageXOffset;
        y += window.pageYOffset;
    }

    var parts = TM_Parts( submenu );
    for ( var i = 0 ; i < parts.length ; i++ )
    {
        if ( parts[ i ] )
        {
            parts[ i ].style.left = x + "px";
            parts[ i ].style.top = y + "px";
            parts[ i ].style.width = i > 0 ? submenu.offsetWidth + "px" : "";
            parts[ i ].style.height = i > 0 ? submenu.offsetHeight + "px" : "";
        }
    }
}

// A submenu with the underlays written before it.
function TM_Parts( submenu )
{
    return [ submenu , document.getElementById( submenu.id + "__underlay" ) , document.getElementById( submenu.id + "__iframe" ) ];
}

// Shows or hides a submenu with its underlays.
function TM_Display( submenu , display )
{
    var parts = TM_Parts( submenu );
    for ( var i = 0 ; i < parts.length ; i++ )
    {
        if ( parts[ i ] )
        {
            parts[ i ].style.display = display;
        }
    }
}

// Sets the colours, and the font when given, of an item, its cells and its links.
function TM_Paint( item , background , color , font )
{
    var parts = [ item ];
    var cells = item.getElementsByTagName( "td" );
    var links = item.getElementsByTagName( "a" );
    for ( var i = 0 ; i < cells.length ; i++ ) parts.push( cells[ i ] );
    for ( var j = 0 ; j < links.length ; j++ ) parts.push( links[ j ] );
    for ( var k = 0 ; k < parts.length ; k++ )
    {
        parts[ k ].style.backgroundColor = background;
        parts[ k ].style.color = color;
        if ( font !== undefined )
        {
            parts[ k ].style.font = font;
        }
    }
}
