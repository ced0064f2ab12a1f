/*
 * Renders the drop-down's options itself in place of the stock rendering. Each item whose value
 * equals GroupValue opens an <optgroup> labelled with its text, and every following option falls
 * inside that group until the next marker or the end of the list.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ServiceCenter_Web.customControls
{
    /// <summary>
    /// A DropDownList whose options can be grouped under &lt;optgroup&gt; labels (Services.lstQueue).
    /// A group is kept as a list item of its own, so it survives the postback with the other items.
    /// </summary>
    public class OptGroupControl : DropDownList
    {
        /// <summary>
        /// A value beginning with a control character; any item holding exactly this value is drawn
        /// as a group label rather than an option.
        /// </summary>
        public const string GroupValue = "\u0001optgroup";

        public void AddItemGroup(string groupName)
        {
            Items.Add(new ListItem(groupName, GroupValue));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            bool inGroup = false;
            // Only the first selected item gets the selected attribute, as in a single-select
            // list.
            bool selected = false;

            foreach (ListItem item in Items)
            {
                if (item.Value == GroupValue)
                {
                    // Groups do not nest: an open group is closed before the next one opens.
                    if (inGroup)
                    {
                        writer.WriteEndTag("optgroup");
                        writer.WriteLine();
                    }
                    writer.WriteBeginTag("optgroup");
                    writer.WriteAttribute("label", item.Text, true);
                    writer.Write(HtmlTextWriter.TagRightChar);
                    writer.WriteLine();
                    inGroup = true;
                    continue;
                }

                writer.WriteBeginTag("option");
                if (item.Selected && !selected)
                {
                    writer.WriteAttribute("selected", "selected");
                    selected = true;
                }
                writer.WriteAttribute("value", item.Value, true);
                writer.Write(HtmlTextWriter.TagRightChar);
                HttpUtility.HtmlEncode(item.Text, writer);
                writer.WriteEndTag("option");
                writer.WriteLine();

                if (Page != null)
                {
                    // Replacing the stock rendering means option values must be registered for
                    // event validation here, or their postbacks are rejected. Group markers are
                    // not registered, so they cannot be posted back.
                    Page.ClientScript.RegisterForEventValidation(UniqueID, item.Value);
                }
            }

            // Closes the last group, which no later marker closes.
            if (inGroup)
            {
                writer.WriteEndTag("optgroup");
                writer.WriteLine();
            }
        }
    }
}
