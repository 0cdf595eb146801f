/*
 * Holds frame appearance settings as strings: a layout, a frame name, a logo picture, two action
 * values and six pairs of background and foreground colors for Logo, Main, Box1, Box2, TableHeader
 * and TableRow. Each property reads and writes only its own field. Nothing converts or checks the
 * values, so any text is kept as given, whether or not it is a valid color.
 */
namespace Evvilix.eShop.Web.Admin.DataClasses
{
    public class FrameInfoData
    {
        /// <summary>
        /// All seventeen fields start as "", so a property that was never set reads as an empty
        /// string rather than null.
        /// </summary>
        private string m_ActionModule = "";
        private string m_Box1BgColor = "";
        private string m_Box1Color = "";
        private string m_Box2BgColor = "";
        private string m_Box2Color = "";
        private string m_FrameLayout = "";
        private string m_FrameName = "";
        private string m_LogoBgColor = "";
        private string m_LogoColor = "";
        private string m_LogoPicture = "";
        private string m_MainBgColor = "";
        private string m_MainColor = "";
        private string m_TableHeaderBgColor = "";
        private string m_TableHeaderColor = "";
        private string m_TableRowBgColor = "";
        private string m_TableRowColor = "";
        private string m_WizardAction = "";

        /// <summary>
        /// WizardAction and ActionModule are separate plain strings, and this class does not relate
        /// them to each other.
        /// </summary>
        public string WizardAction
        {
            get { return m_WizardAction; }
            set { m_WizardAction = value; }
        }

        public string ActionModule
        {
            get { return m_ActionModule; }
            set { m_ActionModule = value; }
        }

        public string FrameLayout
        {
            get { return m_FrameLayout; }
            set { m_FrameLayout = value; }
        }

        public string LogoPicture
        {
            get { return m_LogoPicture; }
            set { m_LogoPicture = value; }
        }

        /// <summary>
        /// Each color pair is stored in two separate fields, so setting a BgColor property never
        /// changes its Color partner, and the reverse also holds.
        /// </summary>
        public string LogoBgColor
        {
            get { return m_LogoBgColor; }
            set { m_LogoBgColor = value; }
        }

        public string LogoColor
        {
            get { return m_LogoColor; }
            set { m_LogoColor = value; }
        }

        public string MainBgColor
        {
            get { return m_MainBgColor; }
            set { m_MainBgColor = value; }
        }

        public string MainColor
        {
            get { return m_MainColor; }
            set { m_MainColor = value; }
        }

        public string Box1BgColor
        {
            get { return m_Box1BgColor; }
            set { m_Box1BgColor = value; }
        }

        public string Box1Color
        {
            get { return m_Box1Color; }
            set { m_Box1Color = value; }
        }

        public string Box2BgColor
        {
            get { return m_Box2BgColor; }
            set { m_Box2BgColor = value; }
        }

        public string Box2Color
        {
            get { return m_Box2Color; }
            set { m_Box2Color = value; }
        }

        public string TableHeaderBgColor
        {
            get { return m_TableHeaderBgColor; }
            set { m_TableHeaderBgColor = value; }
        }

        public string TableHeaderColor
        {
            get { return m_TableHeaderColor; }
            set { m_TableHeaderColor = value; }
        }

        public string TableRowBgColor
        {
            get { return m_TableRowBgColor; }
            set { m_TableRowBgColor = value; }
        }

        public string TableRowColor
        {
            get { return m_TableRowColor; }
            set { m_TableRowColor = value; }
        }

        public string FrameName
        {
            get { return m_FrameName; }
            set { m_FrameName = value; }
        }
    }
}
