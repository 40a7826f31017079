using System;

namespace FT.PaymentGateway
{
    /// <summary>
    /// Base of the gateway's pages: a request with no signed-in client goes to the sign-in.
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        protected override void OnInit(EventArgs e)
        {
            if (SessionManager.GetLoggedinUser == null)
            {
                Response.Redirect(ConfigManager.SIGNIN_URL);
            }
            base.OnInit(e);
        }
    }
}
