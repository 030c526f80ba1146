using System;
using System.Collections;

namespace DrameTec.TextMenu
{
    /// <summary>
    /// TextMenu items collection, filled by the page parser from the &lt;tm:Item /&gt; children.
    /// </summary>
    public class ItemsCollection : CollectionBase
    {
        /// <summary>
        /// Gets or sets the item at the given index.
        /// </summary>
        public Item this[ int index ]
        {
            get
            {
                return (Item) List[ index ];
            }
            set
            {
                List[ index ] = value;
            }
        }

        /// <summary>
        /// Adds an item to the end of the collection.
        /// </summary>
        public int Add( Item item )
        {
            return List.Add( item );
        }
    }
}
