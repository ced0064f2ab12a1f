namespace ServiceCenter_Web
{
    public partial class RequestDetail
    {
        protected global::System.Web.UI.WebControls.Label productInterestTitle;
        protected global::System.Web.UI.UpdatePanel UpdatePanelProps;
        protected global::System.Web.UI.WebControls.Label reqID;
        protected global::System.Web.UI.WebControls.Label lblWaitTimeTitle;
        protected global::System.Web.UI.WebControls.Label lblWaitTime;
        protected global::System.Web.UI.WebControls.Label name;
        protected global::System.Web.UI.WebControls.Label lbl;
        protected global::System.Web.UI.WebControls.Label lblServiceTime;
        protected global::System.Web.UI.WebControls.Label requestDate;
        protected global::System.Web.UI.WebControls.Label lblTimeInTitle;
        protected global::System.Web.UI.WebControls.Label timeIn;
        protected global::System.Web.UI.WebControls.Label lblReferred;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label timeSeen;
        protected global::System.Web.UI.WebControls.Label completedBy;
        protected global::System.Web.UI.WebControls.Label lblTimeOutTitle;
        protected global::System.Web.UI.WebControls.Label timeOut;
        protected global::System.Web.UI.WebControls.Label status;
        protected global::System.Web.UI.WebControls.Label serviceQueue;
        protected global::System.Web.UI.WebControls.Label nocustomerPic;
        protected global::System.Web.UI.WebControls.HyperLink customerPicLarge;
        protected global::System.Web.UI.WebControls.Image customerPic;
        protected global::System.Web.UI.WebControls.Label custComments;
        protected global::System.Web.UI.WebControls.Label comments;
        protected global::System.Web.UI.WebControls.GridView lstAttachments;
        protected global::System.Web.UI.WebControls.Table tblCustomFields;
        protected global::System.Web.UI.UpdatePanel UpdatePanelServices;
        protected global::System.Web.UI.WebControls.GridView lstService;
        protected global::System.Web.UI.UpdatePanel UpdatePanelXSell;
        protected global::System.Web.UI.WebControls.GridView lstCrossSell;
        protected global::System.Web.UI.UpdatePanel UpdatePanelTickets;
        protected global::System.Web.UI.WebControls.GridView lstTickets;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Button cmdClose;
        protected global::System.Web.UI.WebControls.Button cmdEdit;
        protected global::System.Web.UI.WebControls.Button cmdDelete;
        protected global::System.Web.UI.UpdatePanel UpdatePanelRequest;
        protected global::System.Web.UI.WebControls.Label requestStatus;
        protected global::System.Web.UI.WebControls.TextBox dateInEdit;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected global::System.Web.UI.WebControls.TextBox timeInEdit;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;
        protected global::System.Web.UI.WebControls.Table tblTickets;
        protected global::System.Web.UI.WebControls.TableHeaderRow TableHeaderRow1;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell1;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell2;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell3;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell4;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell5;
        protected global::System.Web.UI.UpdatePanel UpdatePanelWorkedServices;
        protected global::System.Web.UI.WebControls.Table tblServices;
        protected global::System.Web.UI.WebControls.TableHeaderRow TableHeaderRow2;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell6;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell7;
        protected global::System.Web.UI.WebControls.TableHeaderCell TableHeaderCell8;
        protected global::System.Web.UI.WebControls.TextBox openComments;
        protected global::System.Web.UI.WebControls.TextBox closingComments;
        protected global::System.Web.UI.WebControls.DropDownList lstCompleteBy;
        protected global::System.Web.UI.WebControls.DropDownList lstReferBy;
        protected global::System.Web.UI.WebControls.Button cmdSumbitEdit;
        protected global::System.Web.UI.WebControls.LinkButton cmdCancelEdit;
    }
}
