/*
 * User control that, on load, asks the Axia Frakt SOAP service for the consignments matching
 * SendersRef. It uses the address and API key from the AXIAFRAKT module settings. The results go
 * into Consignments; on failure, the exception text goes into msg and the log. OrderNo is another
 * name for SendersRef.
 */
using System;
using Plugin.AxiaFrakt.AxiaFrakt;
using System.ServiceModel;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Log;

namespace Plugin.AxiaFrakt
{
    public class consignment : System.Web.UI.UserControl
    {
        public string SendersRef { get; set; }
        public string OrderNo { 
            get { return SendersRef; }
            set { SendersRef = value; } 
        }
        public Consignment[] Consignments { get; set; }
        public string msg { get; set; }
        public bool IsAdmin => MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators");
        public string Header { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a reference no call is made, and Consignments stays null.
            if (string.IsNullOrEmpty(SendersRef))
            {
                return;
            }
            try
            {
                // The `as` cast yields null when the module is missing; the next line then throws,
                // and the catch below records it.
                var module = Configuration.Modules[AxiaFraktPlugin.ModuleName] as Evvilix.eShop.Lib.Configuration.Module;
                var url = module.GetProperty(AxiaFraktPlugin.ServiceUrlPropertyName, AxiaFraktPlugin.DefaultServiceUrl);
                // An https address gets the transport-secured binding and any other scheme plain
                // HTTP; the cast gives both branches one type.
                var binding = url.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? new BasicHttpsBinding() : (System.ServiceModel.Channels.Binding)new BasicHttpBinding();
                var endpoint = new EndpointAddress(url);
                using (var service = new AxiafraktPublicSoapClient(binding, endpoint))
                {
                    var r = service.getConsignments(new ConsignmentsRequest
                    {
                        APIKey = module.GetProperty<string>(AxiaFraktPlugin.ApiKeyPropertyName),
                        SendersRef = SendersRef
                    });
                    Consignments = r.Consigments;
                }
            }
            catch (Exception ex)
            {
                // Keeps the full exception text, stack included, for the page to show.
                msg = ex.ToString();
                Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Error, ex.Message, ex.ToString());
            }
        }
    }
}
