/*
 * Fetches a single ERP article as a DataTable through the platform's Fusion client messaging.
 * FindErpArticle builds a filter on the article number and picks the article service by ERP client
 * type. ExecuteDataRequest sends the message and returns null on any failure.
 */
using System.Data;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Plugin.OciPunchOut;

static class PuchOutHelpers
{
    internal static DataTable FindErpArticle(string articleNo)
    {
        var main = Domain.MainClass;
        // The message body is disposed when the method returns, after the response table has been
        // taken from the reply.
        using var messageBody = new MessageBody
        {
            ["LanguageCode"] = main.Library.CurrentCulture,
            ["Conditions"] = new FilterElements { new FilterCondition("Number", articleNo) }
        };
        // Both branches call GetArticles with the same arguments and differ only in the service
        // name.
        bool isZeta = Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness;
        if (isZeta)
        {
            return ExecuteDataRequest(messageBody, "Business.Article", "GetArticles", 5000, null, null);
        }
        else
        {
            return ExecuteDataRequest(messageBody, "Global.Article", "GetArticles", 5000, null, null);
        }
    }

    internal static DataTable ExecuteDataRequest(IMessageBody body, string service, string method, int timeout, int? startRecord, int? maxRecords)
    {
        // Paging keys are added only when a value is given, so both callers here send no paging.
        if (body == null)
            body = new MessageBody();
        if (startRecord != null)
            body["StartRecord"] = (int)startRecord;
        if (maxRecords != null)
            body["MaxRecords"] = (int)maxRecords;

        IMessage response = ((FusionClient)Domain.eShopClient).SendRequestMessage(body, service, method, timeout);
        if (response == null)
        {
            Logging.Log(LogContent.Error, "No response from " + service + "." + method);
            return null;
        }

        // A non-zero error code is logged together with the server's message, and null is returned
        // like the other failure paths.
        if (response.Head.ErrorCode != 0)
        {
            Logging.Log(LogContent.Error, "Error received from " + service + "." + method + ", error code: " + response.Head.ErrorCode, response.Head.ErrorMessage);
            return null;
        }

        if (response.Body == null)
            return null;

        // Null is also returned when "Data" is absent or is not a DataTable.
        return response.Body["Data"] as DataTable;
    }
}
