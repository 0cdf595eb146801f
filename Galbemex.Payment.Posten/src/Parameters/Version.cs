/*
 * The Version parameter, whose value is never below 3.
 */
namespace Galbemex.Payment.Posten.Parameters
{
    public sealed class Version : Parameter
    {
        #region Constants
        const int MINIMUM_SUPPORTED_VERSION = 3;
        #endregion
        public override string Value
        {
            get { return base.Value; }
            set
            {
                int version;
                // Unparsable input leaves version at 0, so "abc" and "2" both become "3" while "5"
                // stays "5".
                int.TryParse(value, out version);

                if (version < MINIMUM_SUPPORTED_VERSION)
                    version = MINIMUM_SUPPORTED_VERSION;

                base.Value = version.ToString();
            }
        }
        public Version() : base("Version") { }
    }
}
