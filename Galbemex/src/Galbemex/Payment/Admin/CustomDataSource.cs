/*
 * Supplies data to bound controls through one view, created on first use. Data and Client are
 * forwarded to that view, so the page can choose which client's data it serves before binding.
 */
using System;
using System.Web.UI;

namespace Galbemex.Payment.Admin
{
	public class CustomDataSource : DataSourceControl
	{
		private CustomDataSourceView m_view;

		/// <summary>
		/// Created lazily, so the property setters and GetView always share the same instance.
		/// </summary>
		private CustomDataSourceView DefaultView
		{
			get
			{
				if (m_view == null)
				{
					m_view = CreateDataSourceView(this, "DefaultView");
				}
				return m_view;
			}
		}

		public string Data
		{
			set { DefaultView.Data = value; }
		}

		public string Client
		{
			set { DefaultView.Client = value; }
			get { return DefaultView.Client; }
		}

		private static CustomDataSourceView CreateDataSourceView(IDataSource owner, string viewName)
		{
			return new CustomDataSourceView(owner, viewName);
		}

		/// <summary>
		/// A null or empty name, or "DefaultView" in any letter case, returns the single view. Any
		/// other name throws.
		/// </summary>
		protected override DataSourceView GetView(string viewName)
		{
			if (!String.IsNullOrEmpty(viewName) && !String.Equals(viewName, "DefaultView", StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException(String.Format("View name '{0}' is not valid", viewName));
			}
			return DefaultView;
		}
	}
}
