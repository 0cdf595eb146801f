using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using Galbemex.Payment.Terminal.Context;
using Galbemex.Payment.Terminal.Exceptions;
using Galbemex.Payment.Terminal.Resources;

namespace Galbemex.Payment.Terminal
{
    /// <summary>
    /// The payment terminal of one customer session: the selected provider (terminal payment
    /// method), the payment request handed to it and the response it gave. The merchant's pages
    /// select a provider and call Execute; the provider's handlers under TerminalPath take the
    /// customer to the provider and back, and leave the outcome in PaymentResponse.
    /// </summary>
    public class TerminalContext
    {
        private const string SessionKey = "Galbemex.Payment.Terminal.TerminalContext";
        private const string CacheKeyPrefix = SessionKey + ":";

        private static readonly object _dataSourceLock = new object();
        private static TerminalConfiguration _dataSource;
        private static string _dataSourceFile;

        private int _selectedTerminalPaymentMethodId;

        /// <summary>
        /// The folder of the providers' handlers: request.aspx (and response.aspx, cancel.aspx)
        /// of a provider are under TerminalPath + its Uid.
        /// </summary>
        public static string TerminalPath = "~/dotnetpayment/";

        /// <summary>
        /// A payment method offered to the customer.
        /// </summary>
        public class PayMethod
        {
            public int Id { get; set; }

            public string Title { get; set; }
        }

        public TerminalContext(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// The terminal context of the current session, made on first use.
        /// </summary>
        public static TerminalContext Current
        {
            get
            {
                HttpContext httpContext = HttpContext.Current;
                TerminalContext terminalContext = httpContext.Session[SessionKey] as TerminalContext;
                if (terminalContext == null)
                {
                    terminalContext = new TerminalContext(httpContext.Session.SessionID);
                    httpContext.Session[SessionKey] = terminalContext;
                }

                // Kept for as long as the session, so that FindTerminalContext can revive it.
                HttpRuntime.Cache.Insert(CacheKeyPrefix + terminalContext.Id, terminalContext, null, Cache.NoAbsoluteExpiration,
                    TimeSpan.FromMinutes(httpContext.Session.Timeout));
                return terminalContext;
            }
        }

        /// <summary>
        /// Finds the context of a request that lost its session cookie, such as a provider's post
        /// back: the first live context whose validator accepts the request.
        /// </summary>
        public static TerminalContext FindTerminalContext(HttpContext httpContext)
        {
            foreach (DictionaryEntry entry in HttpRuntime.Cache)
            {
                TerminalContext terminalContext = entry.Value as TerminalContext;
                if (terminalContext != null && ((string)entry.Key).StartsWith(CacheKeyPrefix, StringComparison.Ordinal)
                    && terminalContext.OnValidateContext != null && terminalContext.OnValidateContext(httpContext, terminalContext))
                {
                    return terminalContext;
                }
            }

            return null;
        }

        /// <summary>
        /// The session id of the context.
        /// </summary>
        public string Id { get; private set; }

        public PaymentRequest PaymentRequest { get; set; }

        public PaymentResponse PaymentResponse { get; set; }

        /// <summary>
        /// The last error of the terminal.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Voids the current transaction; set by the provider's handler once a payment went through.
        /// </summary>
        public VoidTransactionHandler OnVoidTransaction { get; set; }

        /// <summary>
        /// Tells whether a request without session cookie belongs to this context.
        /// </summary>
        public ContextValidatorHandler OnValidateContext { get; set; }

        /// <summary>
        /// True on the administration pages.
        /// </summary>
        public bool AdminMode { get; set; }

        /// <summary>
        /// The terminal configuration file, by default App_Data/TerminalConfiguration.xml of the site.
        /// </summary>
        public string DataSourceFile
        {
            get { return _dataSourceFile ?? HostingEnvironment.MapPath("~/App_Data/TerminalConfiguration.xml"); }
            set { _dataSourceFile = value; }
        }

        /// <summary>
        /// The terminal configuration, shared by all sessions; read from DataSourceFile on first use.
        /// Null when there is no such file.
        /// </summary>
        public TerminalConfiguration DataSource
        {
            get
            {
                lock (_dataSourceLock)
                {
                    if (_dataSource == null && File.Exists(this.DataSourceFile))
                    {
                        TerminalConfiguration dataSource = new TerminalConfiguration();
                        dataSource.ReadXml(this.DataSourceFile, TerminalConfiguration.ConfigurationType.Normal);
                        _dataSource = dataSource;
                    }

                    return _dataSource;
                }
            }
            set
            {
                lock (_dataSourceLock)
                {
                    _dataSource = value;
                }
            }
        }

        /// <summary>
        /// The general settings of the terminal.
        /// </summary>
        public TerminalConfiguration.GeneralRow GeneralDetails
        {
            get
            {
                TerminalConfiguration dataSource = this._GetDataSource();
                if (dataSource.General.Rows.Count == 0)
                {
                    dataSource.General.Rows.Add(dataSource.General.NewGeneralRow());
                }

                return dataSource.General[0];
            }
        }

        /// <summary>
        /// The selected provider.
        /// </summary>
        public TerminalConfiguration.TerminalPaymentMethodRow TerminalPaymentMethodDetails
        {
            get
            {
                TerminalConfiguration.TerminalPaymentMethodRow row = this._GetDataSource().TerminalPaymentMethod.FindById(this._selectedTerminalPaymentMethodId);
                if (row == null)
                {
                    throw new PaymentException(Errors.NoTerminalPaymentMethodSelected);
                }

                return row;
            }
        }

        /// <summary>
        /// Selects the provider to pay with. Id 0 selects the one enabled provider, or none when
        /// none is enabled.
        /// </summary>
        public void SelectTerminalPaymentMethod(int id)
        {
            TerminalConfiguration dataSource = this._GetDataSource();
            if (id == 0)
            {
                List<TerminalConfiguration.TerminalPaymentMethodRow> enabled = dataSource.TerminalPaymentMethod.Where(row => row.Enabled).ToList();
                if (enabled.Count > 1)
                {
                    throw new PaymentException(Errors.AutodetectTerminalPaymentMethodToMany);
                }

                this._selectedTerminalPaymentMethodId = enabled.Count == 1 ? enabled[0].Id : 0;
                return;
            }

            TerminalConfiguration.TerminalPaymentMethodRow selected = dataSource.TerminalPaymentMethod.FindById(id);
            if (selected == null || !selected.Enabled)
            {
                throw new PaymentException(Errors.InvalidTerminalPaymentMethodId);
            }

            this._selectedTerminalPaymentMethodId = id;
        }

        /// <summary>
        /// The enabled providers that take the currency (all enabled ones for an empty currency).
        /// </summary>
        public List<PayMethod> GetTerminalPaymentMethods(string currency)
        {
            return this._GetDataSource().TerminalPaymentMethod
                .Where(row => row.Enabled && (string.IsNullOrEmpty(currency) || _SupportsCurrency(row, currency)))
                .Select(row => new PayMethod { Id = row.Id, Title = row.Name })
                .ToList();
        }

        /// <summary>
        /// Checks the request and sends the customer to the selected provider's request handler.
        /// </summary>
        public void Execute(PaymentRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (string.IsNullOrEmpty(request.InternalRef))
            {
                throw new PaymentException(string.Format(Errors.InvalidRequest, "InternalRef"));
            }

            if (request.Currency == null || request.Currency.Length != 3)
            {
                throw new PaymentException(Errors.ErrorCurrencyLength);
            }

            if (request.Amount <= 0)
            {
                throw new PaymentException(Errors.InvalidAmount);
            }

            TerminalConfiguration.TerminalPaymentMethodRow paymentMethod = this.TerminalPaymentMethodDetails;
            if (!_SupportsCurrency(paymentMethod, request.Currency))
            {
                throw new PaymentException(Errors.UnsupportedCurrencyOrPaymentMethod);
            }

            this.Clear();
            this.PaymentRequest = request;

            HttpContext.Current.Response.Redirect(VirtualPathUtility.ToAbsolute(TerminalPath + paymentMethod.Uid + "/request.aspx"), false);
        }

        /// <summary>
        /// Voids the current transaction through its provider.
        /// </summary>
        public PaymentResponse VoidTransaction()
        {
            if (this.OnVoidTransaction == null)
            {
                return new PaymentResponse
                {
                    TransactionStatus = TransactionStatus.Rejected,
                    StatusCode = Errors.TerminalGenericExceptionCode,
                    StatusMessage = "No transaction to void."
                };
            }

            return this.OnVoidTransaction(this);
        }

        /// <summary>
        /// Forgets the current payment.
        /// </summary>
        public void Clear()
        {
            this.PaymentRequest = null;
            this.PaymentResponse = null;
            this.Error = null;
            this.OnVoidTransaction = null;
            this.OnValidateContext = null;
        }

        /// <summary>
        /// Writes the request and the state of the payment to the trace.
        /// </summary>
        public void Trace(HttpContext httpContext)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0} Terminal {1}: {2} {3}", DateTime.Now, this.Id, httpContext.Request.HttpMethod, httpContext.Request.RawUrl));
            foreach (string key in httpContext.Request.Form)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("   {0}={1}", key, httpContext.Request.Form[key]));
            }

            if (this.PaymentRequest != null)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("   Request: ref {0}, transaction {1}, {2} {3}", this.PaymentRequest.InternalRef, this.PaymentRequest.TransactionId, this.PaymentRequest.Amount, this.PaymentRequest.Currency));
            }

            if (this.PaymentResponse != null)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("   Response: {0} {1} {2}, validated {3}", this.PaymentResponse.TransactionStatus, this.PaymentResponse.StatusCode, this.PaymentResponse.StatusMessage, this.PaymentResponse.Validated));
            }

            if (this.Error != null)
            {
                System.Diagnostics.Trace.WriteLine("   Error: " + this.Error);
            }
        }

        private TerminalConfiguration _GetDataSource()
        {
            TerminalConfiguration dataSource = this.DataSource;
            if (dataSource == null)
            {
                throw new PaymentException(Errors.DataSourceMissing);
            }

            return dataSource;
        }

        private static bool _SupportsCurrency(TerminalConfiguration.TerminalPaymentMethodRow row, string currency)
        {
            return string.IsNullOrEmpty(row.SupportedCurrency)
                || row.SupportedCurrency.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(currency, StringComparer.OrdinalIgnoreCase);
        }
    }
}
