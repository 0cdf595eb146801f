/*
 * Declares a license service that reports the licensed customer, a transaction total against a
 * limit and the licensed modules. It also declares RefreshLicense and checks that return a
 * LicenseStatus for a module id, an assembly or the license as a whole.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Licensing;

namespace Evvilix.eShop.Web.Base.Plugins
{
    public enum LicenseStatus
    {
        /// <summary>
        /// Unknown is 0, the value of an unset status.
        /// </summary>
        Unknown,
        LicenseRequired,
        Available,
        Invalid,
        Expired
    }
    public interface ILicenseService
    {
        int LicenseNumber { get; }
        string CustomerName { get; }
        string CustomerNumber { get; }
        int TransactionTotal { get; }
        int TransactionLimit { get; }
        List<LicenseModule> Modules { get; }
        LicenseStatus CheckLicense(string moduleId);
        LicenseStatus CheckLicense(Assembly assembly);
        LicenseStatus CheckLicense();
        void RefreshLicense();
    }

}
