using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Erp;


/// <summary>
/// Represents the ERP system "ErpDocumentDataClass" class.
/// </summary>
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
public class ErpDocumentDataClass : ErpBaseDataClass
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErpDocumentDataClass"/> class.
        /// </summary>
        /// <param name="baseserver">The base server.</param>
        /// <param name="compId">The comp id.</param>
        public ErpDocumentDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
        {
        }

        /// <summary>
        /// Gets the type of the KeywordEnum.
        /// </summary>
        /// <value>The type of the keyword.</value>
        public override System.Type KeywordEnum => typeof(ErpDocumentFields);

        /// <summary>
        /// Gets the object id from keyword.
        /// </summary>
        /// <param name="keyword">The keyword.</param>
        /// <returns></returns>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            // The match ignores case, so "number" and "Number" give the same id; an unknown
            // keyword gives 0, which callers read as "not a mapped field".
            if (System.Enum.TryParse(keyword, true, out ErpDocumentFields x))
            {
                return (int)x;
            }

            return 0;
        }

        /// <summary>
        /// Requeries for filter condition result.
        /// </summary>
        /// <returns></returns>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            //
            //Overriden method. Do not throw any exceptions (return Result enumeration instead).
            //

            var result = base.bdRequeryFilterCondition();

            // If the base requery fails, no request is sent and OperationFailed is returned.
            if (result == ErrorCodes.Succeeded)
            {
                var conditions = new Evvilix.Sys.Lib.Data.FilterElements();
                var body = new Evvilix.Sys.Lib.Messaging.MessageBody();
                body["Conditions"] = conditions;

                // Every FilterTable entry becomes a condition. The "filter" key holds a raw
                // expression string, and every other key is sent as a field-equals-value
                // condition.
                foreach (System.Collections.Generic.KeyValuePair<string, object> filter in FilterTable)
                {
                    var key = filter.Key;

                    switch (key)
                    {
                        case "filter":
                            conditions.Add(new Evvilix.Sys.Lib.Data.FilterExpression((string)filter.Value));
                            break;
                        default:
                            conditions.Add(new Evvilix.Sys.Lib.Data.FilterCondition(filter.Key, filter.Value));
                            break;
                    }
                }

                // The document service is asked to check that the files exist, and it gets the
                // configured article document prefix.
                body["CheckExistFiles"] = true;
                body["DocumentPrefix"] = Domain.Configuration.GlobalIntegration.ArticleDocumentPrefix;

                //
                // Fetching data from fusion erp server
                //

                if (ExecuteRequest(body, "Global.Document", "GetLinkedDocuments", 20_000) == ErrorCodes.Succeeded)
                {
                    return ErrorCodes.Succeeded;
                }
            }

            // This is reached both when the base requery fails and when the request fails.
            return ErrorCodes.OperationFailed;
        }
    }
