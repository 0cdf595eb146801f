/*
 * Fetches documents linked to business records through the Business.Document service's
 * GetLinkedDocuments request. A requery turns every filter table entry into a condition, maps
 * productno to the ProdNo column and takes filter as a raw expression. It then sends the
 * conditions together with the configured document group access. Object id 1807 is computed on
 * read from the value of 1808 rather than taken from the row.
 */
using System;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.Business
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessDocumentDataClass : BusinessBaseDataClass
    {
        public BusinessDocumentDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId) { }

        public override Type KeywordEnum
        {
            get { return typeof(ErpDocumentFields); }
        }

        public override int GetObjectIdFromKeyword(string keyword)
        {
            ErpDocumentFields temp;
            if(Enum.TryParse(keyword, true, out temp))
                return (int)temp;
            return 0;
        }

        public override ErrorCodes bdRequeryFilterCondition()
        {
            // The request and conditions are built before the base result is checked, but they are
            // only filled and sent when the base requery succeeded.
            ErrorCodes result = base.bdRequeryFilterCondition();

            FilterElements conditions = new FilterElements();
            IMessageBody request = new MessageBody();
            request["Conditions"] = conditions;

            if(result == ErrorCodes.Succeeded)
            {
                foreach(var item in FilterTable)
                {
                    switch(item.Key)
                    {
                        case "productno":
                            conditions.Add(new FilterCondition("ProdNo", item.Value));
                            break;

                        case "filter":
                            // The value must be a string; any other type makes this cast throw an
                            // InvalidCastException.
                            conditions.Add(new FilterExpression((string)item.Value));
                            break;

                        default:
                            // Unknown keys pass through unchanged as column names, with their
                            // value as the match.
                            conditions.Add(new FilterCondition(item.Key, item.Value));
                            break;
                    }
                }

                string docGroupAccess = Configuration.BusinessIntegration.DocumentGroupAccess;

                // With no document group access configured, the method logs a warning and returns
                // BusinessClassDefaultOpenSet without querying, unlike the BusinessClassNotFound
                // returned on other failures.
                if(string.IsNullOrEmpty(docGroupAccess))
                {
                    Logging.Log(LogContent.Warning, "Document group access is not defined.");
                    return ErrorCodes.BusinessClassDefaultOpenSet;
                }

                request["AccessDocumentGroups"] = docGroupAccess;
                request["CheckExistFiles"] = true;
                request["Conditions"] = conditions;

                if(ExecuteRequest(request, "Business.Document", "GetLinkedDocuments", 20000) == ErrorCodes.Succeeded)
                    return ErrorCodes.Succeeded;
            }

            return ErrorCodes.BusinessClassNotFound;
        }

        public override object bdGetValue(int objectId)
        {
            // 1807 is never read from the row: it is FileUtil.GetFileName applied to the 1808
            // (FileNm) value.
            if(objectId == 1807)
            {
                return FileUtil.GetFileName(bdGetString(1808), true);
            }

            return base.bdGetValue(objectId);
        }

        public override string GetFieldObjectName(int objectId)
        {
            // Ids without a case here, such as 1801, 1804 and 1805, are resolved by the base
            // class.
            switch(objectId)
            {
                case 1800:
                    return "Docno";
                case 1802:
                    return "Descr";
                case 1803:
                    return "DocGr";
                case 1806:
                    return "VerNo";
                case 1808:
                    return "FileNm";
                case 1809:
                    return "ProdNo";
                case 1810:
                    return "Srt";
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }
    }
}
