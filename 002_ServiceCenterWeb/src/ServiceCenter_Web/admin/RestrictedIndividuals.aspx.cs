/*
 * Lists restricted individuals sorted by first name in a paged grid. Create opens the edit page
 * without an id. A row command other than paging opens the edit page with that row's data key as
 * the id. Each page change reloads and re-sorts the full list before binding the requested page.
 * Row binding replaces the first cell with the encoded full name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web.admin
{
	public partial class RestrictedIndividuals : PageBase_Admin
	{
		protected UpdatePanel UpdatePanel1;
		protected Button cmdCreate;
		protected GridView lstRecords;

		#region Event Handlers
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				if (!IsPostBack)
					LoadRecords(0);
			}
			catch(Exception ex) { ThrowException(ex); }
		}

		protected void cmdCreate_Click(object sender, EventArgs e)
		{
			try
			{
				Response.Redirect("RestrictedIndividual.aspx", false);
			}
			catch (Exception ex) { ThrowException(ex); }
		}
		protected void lstRecords_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			try
			{
				// Paging commands also raise RowCommand; they are ignored here because
				// PageIndexChanging rebinds the grid.
				if (IsPaging(e)) { } else
				{
					int selectedID = GetDataKeyValue(lstRecords, e);
					Response.Redirect(string.Format("RestrictedIndividual.aspx?id={0}", selectedID), false);
				}
			}
			catch (Exception ex) { ThrowException(ex); }
		}

		protected void lstRecords_PageIndexChanging(object sender, GridViewPageEventArgs e)
		{
			try
			{
				// No list is cached between postbacks, so each page change fetches and sorts
				// everything again.
				LoadRecords(e.NewPageIndex);
			}
			catch (Exception ex) { ThrowException(ex); }
		}

		protected void lstRecords_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			try
			{
				if (IsGridDataRow(e))
				{
					string firstName = GetGridDataStringValue(e, "FirstName");
					string lastName = GetGridDataStringValue(e, "LastName");
					// The names are HTML-encoded because cell Text is rendered as markup; for
					// example, "Ann" and "Lee" show as "Ann Lee".
					e.Row.Cells[0].Text = Server.HtmlEncode(string.Format("{0} {1}", firstName, lastName));
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
					System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}
		#endregion

		#region Page Methods
		private void LoadRecords(int pageIndex)
		{
			try
			{
				FSRestrictedAccess fsRestrictedAccess = new FSRestrictedAccess();
				fsRestrictedAccess.PrimaryConnect = this.dbConnector.GetConnectionString();
				var recordList = fsRestrictedAccess.GetRestrictedList();
				// Sorting on every load keeps the order the same between requests, so a page index
				// points at the same rows each time.
				recordList = recordList.OrderBy(o => o.FirstName).ToList();

				lstRecords.DataSource = recordList;
				lstRecords.PageIndex = pageIndex;
				lstRecords.DataBind();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
					System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}
		#endregion
	}
}
