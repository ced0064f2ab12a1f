// LoginStatus is GalsaRel.LobbyCentral.LoginStatus in every page: the pages import System.Web.UI.WebControls too,
// which has a control of the same name.
global using LoginStatus = GalsaRel.LobbyCentral.LoginStatus;
