namespace Evvilix.Integration.Business.Adapter {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Evvilix.Integration.Business.Adapter.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CannotUpdateLockedActor {
            get {
                return ResourceManager.GetString("CannotUpdateLockedActor", resourceCulture);
            }
        }
        
        internal static string DatabaseErrorOccurred {
            get {
                return ResourceManager.GetString("DatabaseErrorOccurred", resourceCulture);
            }
        }
        
        internal static string DatabaseModelTableMissing {
            get {
                return ResourceManager.GetString("DatabaseModelTableMissing", resourceCulture);
            }
        }
        
        internal static string DetermineCustomerActionFailed {
            get {
                return ResourceManager.GetString("DetermineCustomerActionFailed", resourceCulture);
            }
        }
        
        internal static string EmptyInputDataTable {
            get {
                return ResourceManager.GetString("EmptyInputDataTable", resourceCulture);
            }
        }
        
        internal static string ErrorInitiateDefaultValues {
            get {
                return ResourceManager.GetString("ErrorInitiateDefaultValues", resourceCulture);
            }
        }
        
        internal static string ErrorInitiateDefaultValues2 {
            get {
                return ResourceManager.GetString("ErrorInitiateDefaultValues2", resourceCulture);
            }
        }
        
        internal static string ImportProfileUpdateError {
            get {
                return ResourceManager.GetString("ImportProfileUpdateError", resourceCulture);
            }
        }
        
        internal static string InsertUpdateInActorFailed {
            get {
                return ResourceManager.GetString("InsertUpdateInActorFailed", resourceCulture);
            }
        }
        
        internal static string InvalidDatabaseVersionDate {
            get {
                return ResourceManager.GetString("InvalidDatabaseVersionDate", resourceCulture);
            }
        }
        
        internal static string InvalidParamType {
            get {
                return ResourceManager.GetString("InvalidParamType", resourceCulture);
            }
        }
        
        internal static string MissingOrInvalidParam {
            get {
                return ResourceManager.GetString("MissingOrInvalidParam", resourceCulture);
            }
        }
        
        internal static string NoDatabaseObject {
            get {
                return ResourceManager.GetString("NoDatabaseObject", resourceCulture);
            }
        }
        
        internal static string ParentActorInvalid {
            get {
                return ResourceManager.GetString("ParentActorInvalid", resourceCulture);
            }
        }
        
        internal static string QueryExecutionFailed {
            get {
                return ResourceManager.GetString("QueryExecutionFailed", resourceCulture);
            }
        }
        
        internal static string SaveOrderFailed {
            get {
                return ResourceManager.GetString("SaveOrderFailed", resourceCulture);
            }
        }
        
        internal static string SaveOrderFailedIO {
            get {
                return ResourceManager.GetString("SaveOrderFailedIO", resourceCulture);
            }
        }
        
        internal static string UnableToConnectToDatabase {
            get {
                return ResourceManager.GetString("UnableToConnectToDatabase", resourceCulture);
            }
        }
        
        internal static string UnableToExecuteQuery {
            get {
                return ResourceManager.GetString("UnableToExecuteQuery", resourceCulture);
            }
        }
        
        internal static string UnableToGetCurrencyInfo {
            get {
                return ResourceManager.GetString("UnableToGetCurrencyInfo", resourceCulture);
            }
        }
        
        internal static string UnableToGetPrice {
            get {
                return ResourceManager.GetString("UnableToGetPrice", resourceCulture);
            }
        }
        
        internal static string UnableToGetStock {
            get {
                return ResourceManager.GetString("UnableToGetStock", resourceCulture);
            }
        }
        
        internal static string UnableToLoadDataModel {
            get {
                return ResourceManager.GetString("UnableToLoadDataModel", resourceCulture);
            }
        }
        
        internal static string UnableToReadCreditControlInfo {
            get {
                return ResourceManager.GetString("UnableToReadCreditControlInfo", resourceCulture);
            }
        }
        
        internal static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
    }
}
