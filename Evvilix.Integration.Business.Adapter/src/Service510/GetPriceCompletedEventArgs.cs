#pragma warning disable 1591

namespace Evvilix.Integration.Business.Adapter.Service510 {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetPriceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        internal GetPriceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public GetPriceOutput Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GetPriceOutput)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
