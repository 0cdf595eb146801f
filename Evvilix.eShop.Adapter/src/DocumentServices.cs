/*
 * Registers the eShop.Document service with its single GetDocuments method. That method rejects a
 * request without a body and otherwise answers with a placeholder data table and a success code.
 */
namespace Evvilix.eShop.Adapter
{
	using Evvilix.eShop.Lib;
	using Evvilix.Sys.Lib.Messaging;
	using Evvilix.Fusion.Lib;
	using Evvilix.Sys.Lib.Log;
	using Evvilix.Sys.Lib.Collection;
	
    // eShop.Document
    public sealed class DocumentServices : AdapterService
	{
		public DocumentServices(IFusionServer server, eShopAdapter parent) : base("eShop.Document", server)
        {
            AddMethod("GetDocuments", new AdapterMethod(GetDocuments));
        }

		private void GetDocuments(IMessage request,
			IMessage response, AdapterService adapterService, IFusionSession session)
		{
			// With no response there is nowhere to report an error, so the call returns silently.
			if (response == null)
			    return;
			
			if (request.Body == null)
			{
				string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidBody);
				Logging.Log(LogContent.Error, errorMessage);
				return;
			}

			response.Body["Data"] = new BrowseDataTable("Nothing");
			response.Head.ErrorCode = 0;
		}
	}
}
