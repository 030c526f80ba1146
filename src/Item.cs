using System;

namespace DrameTec.TextMenu
{
    /// <summary>
    /// TextMenu item, declared in markup as &lt;tm:Item /&gt; or created by TextMenu.Add.
    /// </summary>
    public class Item
    {

        #region Constructors

            /// <summary>
            /// Item constructor used by the page parser.
            /// </summary>
            public Item()
            {
            }

            /// <summary>
            /// Item constructor.
            /// </summary>
            public Item( string parentId , string id , string innerHtml ) : this( parentId , id , innerHtml , null , null )
            {
            }

            /// <summary>
            /// Item constructor.
            /// </summary>
            public Item( string parentId , string id , string innerHtml , string url ) : this( parentId , id , innerHtml , url , null )
            {
            }

            /// <summary>
            /// Item constructor.
            /// </summary>
            public Item( string parentId , string id , string innerHtml , string url , string urlTarget )
            {
                ParentID = parentId;
                ID = id;
                InnerHtml = innerHtml;
                Url = url;
                UrlTarget = urlTarget;
            }

        #endregion

        #region Properties

            /// <summary>
            /// ID of the parent item; null or empty for a first-level item.
            /// </summary>
            public string ParentID { get; set; }

            /// <summary>
            /// ID of the item.
            /// </summary>
            public string ID { get; set; }

            /// <summary>
            /// Literal HTML shown in the item.
            /// </summary>
            public string InnerHtml { get; set; }

            private string _url;
            /// <summary>
            /// URL of the item's link; empty when the item has no link.
            /// </summary>
            public string Url
            {
                get
                {
                    return ( _url == null ? "" : _url );
                }
                set
                {
                    _url = value;
                }
            }

            private string _urlTarget;
            /// <summary>
            /// Target of the item's link; empty when the link has no target.
            /// </summary>
            public string UrlTarget
            {
                get
                {
                    return ( _urlTarget == null ? "" : _urlTarget );
                }
                set
                {
                    _urlTarget = value;
                }
            }

        #endregion
    }
}
