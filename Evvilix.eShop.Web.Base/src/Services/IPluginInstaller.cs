/*
 * Fluent plug-in installation steps, in which every method returns the installer so calls can be
 * chained. Commit is one of these chainable steps, and disposal comes from IDisposable.
 */
using System;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Base.Services
{
    public interface IPluginInstaller: IDisposable
    {
        IPluginInstaller AddStyle(params string[] styles);
        IPluginInstaller Commit();
        /// <summary>
        /// File areas keep versions and deleted files unless false is passed.
        /// </summary>
        IPluginInstaller CreateFileArea(string fileArea, bool keepVersions = true, bool keepDeleted = true);
        /// <summary>
        /// A design inherits from NordicCool unless another name is given.
        /// </summary>
        IPluginInstaller Design(string designName, string inherit = "NordicCool");
        IPluginInstaller GlobalText(string name, string value);
        IPluginInstaller LoadTemplates(string path);
        IPluginInstaller Module(string moduleName, Action<Module> action);
        IPluginInstaller UserGroup(string name, string description = null);
    }
}
