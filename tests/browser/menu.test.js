// Browser test: starts the example with the README's start command and drives its menus in
// Debian's chromium.
const { test, before, after } = require( "node:test" );
const assert = require( "node:assert" );
const { spawn } = require( "node:child_process" );
const path = require( "node:path" );
const { chromium } = require( "playwright-core" );

const site = "http://127.0.0.1:8080/";
let server, browser, page;
const errors = [];

before( async () => {
    server = spawn( "bash", [ path.join( __dirname, "../../example/start.sh" ) ], { detached: true, stdio: "inherit" } );
    for ( let tries = 0; ; tries++ ) {
        try {
            if ( ( await fetch( site ) ).ok ) break;
        } catch ( e ) {
            if ( tries > 240 ) throw e;
        }
        await new Promise( done => setTimeout( done, 500 ) );
    }
    browser = await chromium.launch( { executablePath: "/usr/bin/chromium",
        args: [ "--headless", "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update" ] } );
    page = await browser.newPage();
    page.on( "pageerror", e => errors.push( e.message ) );
    await page.goto( site );
} );

after( async () => {
    if ( browser ) await browser.close();
    if ( server ) process.kill( -server.pid, "SIGTERM" );
} );

const box = id => page.evaluate( id => {
    const elem = document.getElementById( id );
    const r = elem.getBoundingClientRect();
    return { left: r.left, top: r.top, right: r.right, bottom: r.bottom,
             shown: getComputedStyle( elem ).display != "none", background: getComputedStyle( elem ).backgroundColor };
}, id );
const near = ( a, b ) => assert.ok( Math.abs( a - b ) <= 1.5, a + " is not at " + b );

test( "submenus open below, nest beside and close", async () => {
    assert.equal( ( await box( "tm_Menu_MainMenu_0" ) ).shown, false );

    await page.hover( "#tm_home" );
    await page.hover( "#tm_products" );
    const products = await box( "tm_products" ), submenu = await box( "tm_Menu_MainMenu_0" );
    assert.ok( submenu.shown );
    near( submenu.top, products.bottom );
    near( submenu.left, products.left );
    assert.equal( products.background, "rgb(228, 233, 239)" );
    assert.ok( ( await box( "tm_Menu_MainMenu_0__underlay" ) ).shown );

    await page.hover( "#tm_tools" );
    const tools = await box( "tm_tools" ), nested = await box( "tm_Menu_MainMenu_1" );
    assert.ok( nested.shown );
    assert.ok( ( await box( "tm_Menu_MainMenu_0" ) ).shown );
    near( nested.left, tools.right );
    near( nested.top, tools.top );
    assert.match( await page.textContent( "#tm_tools" ), /Tools\s*>/ );

    await page.mouse.move( 900, 600 );
    await page.waitForTimeout( 800 );
    assert.equal( ( await box( "tm_Menu_MainMenu_0" ) ).shown, false );
    assert.equal( ( await box( "tm_Menu_MainMenu_1" ) ).shown, false );
    assert.equal( ( await box( "tm_Menu_MainMenu_0__underlay" ) ).shown, false );
    assert.equal( ( await box( "tm_products" ) ).background, "rgb(88, 111, 155)" );
} );

test( "a vertical right-to-left menu opens its submenu on the left", async () => {
    await page.hover( "#tm_news" );
    const news = await box( "tm_news" ), submenu = await box( "tm_Menu_SideMenu_0" );
    assert.ok( submenu.shown );
    near( submenu.right, news.left );
    near( submenu.top, news.top );
} );

test( "the page has no script error", () => {
    assert.deepEqual( errors, [] );
} );
