/*
 * Three ASP.NET web controls for admin setup pages build their HTML as strings through the
 * HtmlList, HtmlInput and BuildControl helpers and write it in one call from Render, with no child
 * controls. Pages set plain string and list properties before rendering, and each form field name
 * is the control ID plus a fixed suffix. MF_Logo renders three file pickers for logo images.
 * NewCopyAction and NewCopyEditAction render a radio group whose "new" option always appears,
 * while the "copy" and "edit" options, each followed by a dropdown, appear only when their lists
 * hold items.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Evvilix.eShop.Lib;



namespace Evvilix.eShop.Web.Admin.Controls
{
	/// <summary>
	/// Renders three logo image pickers with sizes of 256*37, 1*37 and 3*37 px, one for the logo,
	/// one for its background and one for its right end. Of its properties, only LogoImageDesc and
	/// the three image URLs affect the output.
	/// </summary>
	[DefaultProperty("ID"),
	ToolboxData("<{0}:MF_Logo runat=server></{0}:MF_Logo>")]
	public class MF_Logo : System.Web.UI.WebControls.WebControl
	{
		private string m_BackgroundColor = "";
		private string m_BackgroundColorDesc = "";
		private string m_BackgroundColorText = "";
		private string m_CacheRef = "";
		private string m_LogoBgImageUrl = "";
		private string m_LogoBrowseText = "";
		private string m_LogoBrowseTooltip = "";
		private string m_LogoEndImageUrl = "";
		private string m_LogoImageDesc = "";
		private string m_LogoImageText = "";
		private string m_LogoImageUrl = "";
		private string m_MenuSampleText = "";
		private string m_TextColor = "";
		private string m_TextColorDesc = "";
		private string m_TextColorText = "";

        #region Public Properties
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string BackgroundColorText {
			get { return m_BackgroundColorText; }
			set { m_BackgroundColorText = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string BackgroundColorDesc {
			get { return m_BackgroundColorDesc; }
			set { m_BackgroundColorDesc = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string BackgroundColor {
			get { return m_BackgroundColor; }
			set { m_BackgroundColor = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string TextColorText {
			get { return m_TextColorText; }
			set { m_TextColorText = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string TextColorDesc {
			get { return m_TextColorDesc; }
			set { m_TextColorDesc = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string TextColor {
			get { return m_TextColor; }
			set { m_TextColor = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoImageText {
			get { return m_LogoImageText; }
			set { m_LogoImageText = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoImageDesc {
			get { return m_LogoImageDesc; }
			set { m_LogoImageDesc = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoImageUrl {
			get { return m_LogoImageUrl; }
			set { m_LogoImageUrl = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoBgImageUrl {
			get { return m_LogoBgImageUrl; }
			set { m_LogoBgImageUrl = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoEndImageUrl {
			get { return m_LogoEndImageUrl; }
			set { m_LogoEndImageUrl = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoImageCacheRef {
			get { return m_CacheRef; }
			set { m_CacheRef = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string MenuSampleText {
			get { return m_MenuSampleText; }
			set { m_MenuSampleText = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoBrowseText {
			get { return m_LogoBrowseText; }
			set { m_LogoBrowseText = value; }
		}
	[Bindable(true),
		Category("WizardPage"),
		DefaultValue("")]
		public string LogoBrowseTooltip {
			get { return m_LogoBrowseTooltip; }
			set { m_LogoBrowseTooltip = value; }
        }
        #endregion

        /// <summary>
        /// Builds each of the three groups in inner as a title, a description and a file select,
        /// then wraps that group in its own definition list. spacer gathers the first two lists,
        /// and the third is appended on return. All three groups use LogoImageDesc as their
        /// description.
        /// </summary>
        private string GenerateOutput()
        {
            string inner = Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefTitle( null, null, "Logo image (Image size: 256*37 px)", null );

            inner += Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefData( null, null, m_LogoImageDesc, null );

            // The field name is the control ID plus a suffix, and the current URL is passed as the
            // preset value. For example, with ID "Logo1" the three pickers are named "Logo1_Logo",
            // "Logo1_LogoBg" and "Logo1_LogoEnd".
            string file_select = BuildControl.FileSelect( ID + "_Logo", "Images", m_LogoImageUrl );
            inner += Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefData( null, null, file_select, null );



            // inner is reassigned for the next group just below, so the finished first group has
            // to be captured here first, or it would be lost.
            string spacer = HtmlList.BuildDefList( null, null, inner, null );

            inner = Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefTitle( null, null, "Logo background image (Image size: 1*37 px)", null );

            inner += Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefData( null, null, m_LogoImageDesc, null );

            file_select = BuildControl.FileSelect( ID + "_LogoBg", "Images", m_LogoBgImageUrl );
            inner += Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefData( null, null, file_select, null );

            spacer += HtmlList.BuildDefList( null, null, inner, null );

            inner = Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefTitle( null, null, "Logo right end image (Image size: 3*37 px)", null );

            inner += Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefData( null, null, m_LogoImageDesc, null );

            file_select = BuildControl.FileSelect( ID + "_LogoEnd", "Images", m_LogoEndImageUrl );
            inner += Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefData( null, null, file_select, null );


            return spacer + Evvilix.eShop.Web.Admin.HtmlBuilder.HtmlList.BuildDefList( null, null, inner, null );
        }

        

		/// <summary>
		/// Writes only the generated markup and does not call the base Render, so no WebControl
		/// outer tag or style attributes are emitted.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			output.Write( GenerateOutput() );
		}
    }	

	/// <summary>
	/// Lets the user pick between creating a new item and copying one chosen from a dropdown.
	/// </summary>
	[DefaultProperty("ID"),
		ToolboxData("<{0}:NewCopyAction runat=server></{0}:NewCopyAction>")]
	public class NewCopyAction : System.Web.UI.WebControls.WebControl
	{
		private string m_ActionCopyDesc = "";
		private string m_ActionCopyText = "";
		private string m_ActionNewDesc = "";
		private string m_ActionNewText = "";
		/// <summary>
		/// Null until set. During rendering each item is cast to GenericData, so an item of any
		/// other type throws in the foreach.
		/// </summary>
		private System.Collections.ArrayList m_CopyElements;
		private string m_OnClickScript = "";
		/// <summary>
		/// Compared case-sensitively with "new" and "copy". Any other value, including the empty
		/// default, leaves every radio unchecked.
		/// </summary>
		private string m_SelectedAction = "";
		private string m_SelectedCopyElement = "";

        #region Public Properties
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionNewText {
			get { return m_ActionNewText; }
			set { m_ActionNewText = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionNewDesc {
			get { return m_ActionNewDesc; }
			set { m_ActionNewDesc = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionCopyText {
			get { return m_ActionCopyText; }
			set { m_ActionCopyText = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionCopyDesc {
			get { return m_ActionCopyDesc; }
			set { m_ActionCopyDesc = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string SelectedAction {
			get { return m_SelectedAction; }
			set { m_SelectedAction = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public string SelectedCopyElement {
			get { return m_SelectedCopyElement; }
			set { m_SelectedCopyElement = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public System.Collections.ArrayList CopyElements {
			get { return m_CopyElements; }
			set { m_CopyElements = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public string OnClickScript {
			get { return m_OnClickScript; }
			set { m_OnClickScript = value; }
        }
        #endregion

		/// <summary>
		/// The "new" radio and its description come first. The copy radio, its description and the
		/// dropdown follow only when CopyElements has items, and all of it is wrapped in a single
		/// definition list.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			string onclick = "";

			// The result is stored back into the field, so after rendering the property holds the
			// script with the ID already filled in. For example, "go('@ID','@Action')" with ID
			// "P1" becomes "go('P1','@Action')", and the new radio then gets "go('P1','new')".
			m_OnClickScript = m_OnClickScript.Replace("@ID", ID);

			// With no script, onclick stays empty and every radio is built with an empty click
			// handler.
			if (m_OnClickScript.Length > 0) {
				onclick = m_OnClickScript.Replace("@Action", "new");
			}
			string element;
			// Both radios share the name ID + "_SelectedAction", so the browser lets only one be
			// chosen. The value posted is "new" or "copy".
			if (m_SelectedAction == "new") {
				element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "new", m_ActionNewText, true, onclick);
			} else {
				element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "new", m_ActionNewText, false, onclick);;
			}
			buf.Append( HtmlList.BuildDefTitle(element) );
			// Empty descriptions are skipped, so no empty data entry is emitted.
			if (m_ActionNewDesc.Length > 0) {
				buf.Append( HtmlList.BuildDefData(m_ActionNewDesc) );
			}

			// A null or empty list hides the copy option completely, and then only the "new" radio
			// is rendered.
			if (m_CopyElements != null && m_CopyElements.Count > 0) {
				if (m_OnClickScript.Length > 0) {
					onclick = m_OnClickScript.Replace("@Action", "copy");
				}
				if (m_SelectedAction == "copy") {
					element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "copy", m_ActionCopyText, true, onclick);
				} else {
					element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "copy", m_ActionCopyText, false, onclick);;
				}
				buf.Append( HtmlList.BuildDefTitle(element) );
				if (m_ActionCopyDesc.Length > 0) {
					buf.Append( HtmlList.BuildDefData(m_ActionCopyDesc) );
				}


				System.Text.StringBuilder options = new System.Text.StringBuilder();
				// Matching is by exact Name string. If several items share the selected name, each
				// of them gets "selected". If none matches, no option is marked.
				foreach ( GenericData name in m_CopyElements ) {
					if (name.Name == m_SelectedCopyElement) {
						options.Append( HtmlInput.BuildOption(name.Name, "selected") );
					} else {
						options.Append( HtmlInput.BuildOption(name.Name, null) );
					}
				}
				// The dropdown is named ID + "_CopyFirstPage" and uses the CSS class "TInputLrg".
				element = HtmlInput.BuildSelect(ID + "_CopyFirstPage", "TInputLrg", options.ToString(), null);
				buf.Append( HtmlList.BuildDefData(element) );
			}

			output.Write( HtmlList.BuildDefList(buf.ToString()) );
		}
	}


	/// <summary>
	/// Works like NewCopyAction and adds a third "edit" option with its own list, its own selected
	/// item and its own dropdown.
	/// </summary>
	[DefaultProperty("ID"),
		ToolboxData("<{0}:NewCopyEditAction runat=server></{0}:NewCopyEditAction>")]
	public class NewCopyEditAction : System.Web.UI.WebControls.WebControl
	{
		private string m_ActionCopyDesc = "";
		private string m_ActionCopyText = "";
		private string m_ActionEditDesc = "";
		private string m_ActionEditText = "";
		private string m_ActionNewDesc = "";
		private string m_ActionNewText = "";
		/// <summary>
		/// Like m_CopyElements, both lists must hold only GenericData items, since rendering casts
		/// each item to that type.
		/// </summary>
		private System.Collections.ArrayList m_CopyElements;
		private System.Collections.ArrayList m_EditElements;
		private string m_OnClickScript = "";
		private string m_SelectedAction = "";
		private string m_SelectedCopyElement = "";
		private string m_SelectedEditElement = "";


        #region Public Properties
		[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionNewText {
			get { return m_ActionNewText; }
			set { m_ActionNewText = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionNewDesc {
			get { return m_ActionNewDesc; }
			set { m_ActionNewDesc = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionCopyText {
			get { return m_ActionCopyText; }
			set { m_ActionCopyText = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionCopyDesc {
			get { return m_ActionCopyDesc; }
			set { m_ActionCopyDesc = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionEditText {
			get { return m_ActionEditText; }
			set { m_ActionEditText = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string ActionEditDesc {
			get { return m_ActionEditDesc; }
			set { m_ActionEditDesc = value; }
		}
	[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string SelectedAction {
			get { return m_SelectedAction; }
			set { m_SelectedAction = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public string SelectedCopyElement {
			get { return m_SelectedCopyElement; }
			set { m_SelectedCopyElement = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public System.Collections.ArrayList CopyElements {
			get { return m_CopyElements; }
			set { m_CopyElements = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public string SelectedEditElement {
			get { return m_SelectedEditElement; }
			set { m_SelectedEditElement = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public System.Collections.ArrayList EditElements {
			get { return m_EditElements; }
			set { m_EditElements = value; }
		}
	[Bindable(true),
		Category("Data"),
		DefaultValue("")]
		public string OnClickScript {
			get { return m_OnClickScript; }
			set { m_OnClickScript = value; }
        }
        #endregion

		protected override void Render(HtmlTextWriter output)
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			string onclick = "";

			m_OnClickScript = m_OnClickScript.Replace("@ID", ID);

			if (m_OnClickScript.Length > 0) {
				onclick = m_OnClickScript.Replace("@Action", "new");
			}
			string element;
			if (m_SelectedAction == "new") {
				element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "new", m_ActionNewText, true, onclick);
			} else {
				element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "new", m_ActionNewText, false, onclick);
			}
			buf.Append( HtmlList.BuildDefTitle(element) );
			if (m_ActionNewDesc.Length > 0) {
				buf.Append( HtmlList.BuildDefData(m_ActionNewDesc) );
			}


			if (m_CopyElements != null && m_CopyElements.Count > 0) {
				if (m_OnClickScript.Length > 0) {
					onclick = m_OnClickScript.Replace("@Action", "copy");
				}
				if (m_SelectedAction == "copy") {
					element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "copy", m_ActionCopyText, true, onclick);
				} else {
					element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "copy", m_ActionCopyText, false, onclick);
				}
				buf.Append( HtmlList.BuildDefTitle(element) );
				if (m_ActionCopyDesc.Length > 0) {
					buf.Append( HtmlList.BuildDefData(m_ActionCopyDesc) );
				}


				System.Text.StringBuilder options = new System.Text.StringBuilder();
				foreach ( GenericData name in m_CopyElements ) {
					if (name.Name == m_SelectedCopyElement) {
						options.Append( HtmlInput.BuildOption(name.Name, "selected") );
					} else {
						options.Append( HtmlInput.BuildOption(name.Name, null) );
					}
				}
				element = HtmlInput.BuildSelect(ID + "_CopyFirstPage", "TInputLrg", options.ToString(), null);
				buf.Append( HtmlList.BuildDefData(element) );
			}


			// This check is independent of the copy block, so edit can appear without copy and
			// copy without edit. With both lists empty, only "new" is shown.
			if (m_EditElements != null && m_EditElements.Count > 0) {
				if (m_OnClickScript.Length > 0) {
					onclick = m_OnClickScript.Replace("@Action", "edit");
				}
				if (m_SelectedAction == "edit") {
					element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "edit", m_ActionEditText, true, onclick);
				} else {
					element = HtmlInput.BuildRadio(ID + "_SelectedAction", null, "edit", m_ActionEditText, false, onclick);
				}
				buf.Append( HtmlList.BuildDefTitle(element) );
				if (m_ActionEditDesc.Length > 0) {
					buf.Append( HtmlList.BuildDefData(m_ActionEditDesc) );
				}


				System.Text.StringBuilder options = new System.Text.StringBuilder();
				foreach ( GenericData name in m_EditElements ) {
					// Uses SelectedEditElement, not SelectedCopyElement, so the two dropdowns keep
					// separate selections.
					if (name.Name == m_SelectedEditElement) {
						options.Append( HtmlInput.BuildOption(name.Name, "selected") );
					} else {
						options.Append( HtmlInput.BuildOption(name.Name, null) );
					}
				}
				// The name ID + "_EditFirstPage" keeps this dropdown apart from the copy dropdown
				// in the posted form.
				element = HtmlInput.BuildSelect(ID + "_EditFirstPage", "TInputLrg", options.ToString(), null);
				buf.Append( HtmlList.BuildDefData(element) );
			}
			output.Write( HtmlList.BuildDefList(buf.ToString()) );
		}
	}
}
