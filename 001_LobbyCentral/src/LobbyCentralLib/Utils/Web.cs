/*
 * Adds to a drop-down list a method that reorders its items by text by copying them out, sorting
 * and re-adding them.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace GalsaRel.Utils.Web
{
    /// <summary>
    /// A DropDownList whose items can be sorted by their text.
    /// </summary>
    public class SortableDropDownList : DropDownList
    {
        public void SortItems()
        {
            List<ListItem> items = new List<ListItem>();
            foreach (ListItem item in Items)
            {
                items.Add(item);
            }
            // Compares ignoring case under the current culture; List.Sort is not stable, so items
            // with equal text may swap places.
            items.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase));
            Items.Clear();
            Items.AddRange(items.ToArray());
        }
    }
}
