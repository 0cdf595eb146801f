using System;
using System.Reflection;

namespace Galbemex.Payment.Terminal
{

    /// <summary>
    /// Supported card types
    /// </summary>
    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    public enum CreditCardType
    {
        /// <summary>
        /// No card (direct bank payment)
        /// </summary>
        None = 0,

        /// <summary>
        /// Visa
        /// </summary>
        Visa = 1,

        /// <summary>
        /// Master Card
        /// </summary>
        MasterCard = 2,
            
        /// <summary>
        /// Dankort
        /// </summary>
        Dankort = 3,

        /// <summary>
        /// American Express
        /// </summary>
        AmericanExpress = 4,

        /// <summary>
        /// DinnersClub
        /// </summary>
        DinnersClub = 5,

        /// <summary>
        /// Visa Electron
        /// </summary>
        VisaElectron = 6,

        /// <summary>
        /// Maestro
        /// </summary>
        Maestro = 7,

        /// <summary>
        /// Discover
        /// </summary>
        Discover = 8,

        /// <summary>
        /// JCB
        /// </summary>
        JCB = 9,

        /// <summary>
        /// EDankort
        /// </summary>
        EDankort = 10,

        /// <summary>
        /// Unknown - value to return unknown card
        /// </summary>
        Unknown = 99
    }

    /// <summary>
    /// Transaction Status
    /// </summary>
    public enum TransactionStatus
    {
        /// <summary>
        /// Unknown...
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// ...success
        /// </summary>
        Approved = 1,

        /// <summary>
        /// Rejection due to error
        /// </summary>
        Rejected = 2,

        /// <summary>
        /// Transaction was voided
        /// </summary>
        Voided = 3
    };

    /// <summary>
    /// Specifies what transaction types can be supported by the terminal
    /// </summary>
    [Flags]
    public enum TransactionTypes
    {
        /// <summary>
        /// Transaction none is not valid for payment transaction
        /// </summary>
        None = 0,

        /// <summary>
        /// Paying with credit card
        /// </summary>
        CreditCard = 1,

        /// <summary>
        /// Pay directly with bank
        /// </summary>
        DirectBankPayment = 2,

        /// <summary>
        /// Pay by authorization
        /// </summary>
        Authorize = 4,

        /// <summary>
        /// Pay by sale transaction
        /// </summary>
        Sale = 8,

        /// <summary>
        /// Void a sale transaction
        /// </summary>
        VoidSale = 16,

        /// <summary>
        /// Flags combine a payment means with an operation, for example CreditCard | Sale = 9.
        /// </summary>
        VoidAuthorize = 32
    }
}
