/*
 * Lists visitor history for a date range and location, and shows a visitor's photo on demand. On
 * the first request the location list is filled, the signed-in user's location is preselected and
 * both dates are set to today. The search button and grid paging both call DoSearch, which queries
 * the data again on every call and binds the result at the requested page. As each row is bound,
 * its image button points at the image handler or a placeholder. A click on it goes through
 * lstHistory_RowCommand to ShowImage, which refreshes a separate update panel and runs a client
 * script to display the full-size image.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
namespace ServiceCenter_Web.visitorCenter
{
    public partial class Search : PageBase_LoggedIn
    {
        /// <summary>
        /// Controls are filled only on the first request; on postbacks the dropdown selection and
        /// the date boxes keep their posted values through view state.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    LoadLocations();

                    // Both dates use the server's short date format, which DoSearch later parses
                    // back with Convert.ToDateTime under the same culture.
                    startDate.Text = DateTime.Now.ToShortDateString();
                    endDate.Text = DateTime.Now.ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to the base page's ThrowException rather than being rethrown
                // here.
                ThrowException(ex);
            }
        }

        protected void cmdSearch_Click(object sender, EventArgs e)
        {
            try
            {
                // A new search always starts at page 0.
                DoSearch(0);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Fills the location dropdown from all locations, sorted by name, and preselects the
        /// location of the user in session.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                RLocation r = new RLocation();
                r.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable dt = r.GetLocations();

                DataView dv = dt.DefaultView;
                dv.Sort = "locationName";

                location.DataSource = dv;
                location.DataTextField = "locationName";
                location.DataValueField = "locationID";
                location.DataBind();


                // The cast expects Session["sessionUser"] to hold a SessionUser. If that user's
                // location is not in the list, FindByValue returns null and the dropdown keeps its
                // default selection.
                ListItem li = location.Items.FindByValue(((SessionUser)Session["sessionUser"]).LocationID.ToString());
                if (li != null)
                    li.Selected = true;
            }
            catch (Exception exc) { throw new Exception("LoadLocations:  " + exc.Message); }
        }

        protected void lstHistory_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Paging runs the query again with the current values of the filter controls; it does
            // not reuse the previous result.
            DoSearch(e.NewPageIndex);
        }

        private void DoSearch(int pageIndex)
        {
            try
            {
                RVisitor r = new RVisitor();
                r.PrimaryConnect = dbConnector.GetConnectionString();

                // A date string that cannot be parsed throws FormatException, which is wrapped by
                // the catch below. The selected location value is parsed as an integer.
                DataTable dt = r.GetVisitors(Convert.ToDateTime(startDate.Text)
                                            , Convert.ToDateTime(endDate.Text)
                                            , Convert.ToInt32(location.SelectedItem.Value));

                lstHistory.DataSource = dt;
                // PageIndex is set before DataBind so that the grid renders the requested page of
                // the new result.
                lstHistory.PageIndex = pageIndex;
                lstHistory.DataBind();
            }
            catch (Exception exc)
            {
                // The new exception carries the type, the method name, the original message and
                // the stack trace as text only; the original exception is not attached as its
                // inner exception.
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                exc.Message, exc.StackTrace));
            }
        }

        protected void lstHistory_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            // Only data rows carry visitor values; header, footer and pager rows are skipped.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Relies on the first cell's template putting the ImageButton at control index 1;
                // any other layout makes this cast throw.
                ImageButton ib = (ImageButton)e.Row.Cells[0].Controls[1];
                ib.CommandName = "showImage";

                Object imageData = GetGridDataValue(e, "imageData");
                if (imageData != DBNull.Value)
                {
                    // Each row that has an image overwrites this session value, so after binding
                    // it holds the image of the last such row.
                    Session["imageData"] = imageData;
                    // The thumbnail is requested at 125x125 from the handler, keyed by the
                    // visitor's ID.
                    ib.ImageUrl = String.Format("~/handlers/ImageRender.ashx?src=visitor&index={0}&fullsize=false&height=125&width=125", GetGridDataValue(e, "visitorID"));
                    ib.CommandArgument = GetGridDataValue(e, "visitorID").ToString();
                }
                else
                {
                    ib.ImageUrl = "~/images/visitor.gif";
                    // An argument of "0" fails the visitorID > 0 check in lstHistory_RowCommand,
                    // so clicking the placeholder does nothing.
                    ib.CommandArgument = "0";
                }

                // An empty employee name shows as "n/a" in the cell at index 5.
                if (GetGridDataValue(e, "employeeName").ToString().Equals(""))
                {
                    e.Row.Cells[5].Text = "n/a";
                }
            }
        }

        protected void lstHistory_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Page commands are left to lstHistory_PageIndexChanging, and commands with an empty
            // name are ignored.
            if (!e.CommandName.ToUpper().Equals("PAGE"))
            {
                if (!e.CommandName.Equals(""))
                {
                    int visitorID = 0;

                    if (e.CommandName.Equals("showImage"))
                    {
                        visitorID = Convert.ToInt32(e.CommandArgument);
                    }
                    else
                    {
                        // For any command other than showImage, CommandArgument is treated as a
                        // row index into DataKeys.
                        visitorID = Convert.ToInt32(lstHistory.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                    }

                    // Only positive IDs are acted on, and showImage is the only command handled.
                    if (visitorID > 0)
                    {
                        switch (e.CommandName)
                        {
                            case "showImage":
                                ShowImage(visitorID);
                                break;
                        }
                    }
                }
            }
        }

        private void ShowImage(int visitorID)
        {
            try
            {
                // UpdatePanelImage.Update() re-renders only the image panel during the partial
                // postback, and the "openImage" script then displays it.
                visitorImage.ImageUrl = String.Format("~/handlers/ImageRender.ashx?src=visitor&index={0}&fullsize=true", visitorID);
                UpdatePanelImage.Update();

                RunJQueryScript("openImage");
            }
            catch (Exception exc)
            {
                ThrowException(exc);
            }
        }

    }
}
