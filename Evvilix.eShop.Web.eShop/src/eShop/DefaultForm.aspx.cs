/*
 * Page whose load handler does nothing; it has no code-behind logic.
 */
using System;
using System.Web.UI;

namespace Evvilix.eShop.Web.eShop
{
	public class DefaultForm : Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{

		}
	}
}
