/*
 * Fluent installer that edits an eShop administrator configuration and writes it back. The
 * constructor accepts only members of "Administrators", loads the configuration and takes the
 * connected client. Builder methods change the in-memory configuration and return the installer,
 * and Commit saves it; Dispose also calls Commit. File uploads done through SetTemplate and the
 * CreateFileArea request are sent immediately. Design sets CurrentDesign, which LoadTemplates then
 * uses when it registers each .htx file of a folder for the modules named in the file's name.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Hosting;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Log;
using Evvilix.Fusion.Lib;

namespace Evvilix.eShop.Web.Base.Services
{
    public class PluginInstaller : IPluginInstaller, IDisposable
    {
        private readonly eShopSession session;
        private eShopConfiguration config;
        private eShopClient eShopClient;

        public string CurrentDesign { get; private set; }
        public Module CurrentModule { get; private set; }
        public Menu CurrentMenu { get; private set; }
        public MenuItem CurrentMenuItem { get; private set; }

        public PluginInstaller(eShopSession session, eShopClientAccessor eShopClientAccessor)
        {
            this.session = session;
            // A null session and a user outside the group both throw, because the null-conditional
            // result is then not true.
            if (session?.User.IsMemberOfGroup("Administrators") != true)
            {
                throw new Exception("Current user is not member of group Administrators. Cannot run installer.");
            }

            config = session.GetAdministratorConfiguration(true);
            eShopClient = eShopClientAccessor.eShopClient;
        }

        public IPluginInstaller Commit()
        {
            // A failed save is only logged; the installer is returned either way.
            if (session.SaveAdministratorConfiguration(true))
            {
                Logging.LogInfo("Changes was commited by " + session?.User.Name);
            }
            else
            {
                Logging.LogError(Severity.Error, "Unable to commit changes after plugin install");
            }

            return this;
        }

        public IPluginInstaller UserGroup(string name, string description = null)
        {
            // An existing group is kept as is, and its description is not updated.
            if (!((config.UserGroups.ContainsKey(name))))
            {
                config.UserGroups.Add(new UserGroup(name, description));
            }

            return this;
        }


        public IPluginInstaller CreateFileArea(string fileArea, bool keepVersions = true, bool keepDeleted = true)
        {
            // The request carries the repository, the file area name and both flags.
            var body = new Sys.Lib.Messaging.MessageBody
            {
                ["repository"] = config.GeneralConfiguration.Repository,
                ["filearea"] = fileArea,
                ["keepversions"] = keepVersions,
                ["keepdeleted"] = keepDeleted
            };
            eShopClient.SendRequestMessage(body, "Fusion.Files", "CreateFilearea", 10000);
            return this;
        }

        public IPluginInstaller Design(string designName, string inherit = "NordicCool")
        {
            // CurrentDesign is set even when the design already exists, so later LoadTemplates
            // calls target it.
            CurrentDesign = designName;
            foreach (Design design in config.Designs)
            {
                if (design.Name == designName)
                {
                    // An existing design returns early, and no templates are copied to it.
                    return this;
                }
            }

            config.Designs.Add(new Design(designName, designName ?? ""));

            // Each implementation of the inherited design, "NordicCool" by default, is registered
            // again for the new design with the same file name through SetTemplate.
            foreach (Module module in config.Modules.Clone())
            {
                foreach (ModuleImplementation moduleImplementation in module.Implementations)
                {
                    if (moduleImplementation.IsEqualDesign(inherit))
                    {
                        GetModule(module.Name)
                            .SetTemplate(moduleImplementation.FileName, designName);
                    }
                }
            }

            return this;
        }

        public IPluginInstaller Module(string moduleName, Action<Module> action)
        {
            // The module is created if missing, even when the action is null.
            var module = GetModule(moduleName);

            if (action != null)
            {
                action(module);
            }

            return this;
        }


        public IPluginInstaller GlobalText(string name, string value)
        {
            var textCollection = config.Texts;
            // An existing global text is left untouched; a new one has a single value that is also
            // its default.
            if (textCollection.ContainsKey(name))
            {
                return this;
            }

            var text = new Text(name);
            text.TextValues.Add(new TextValue(value));
            text.TextValues.DefaultText = value;
            textCollection.Add(text);
            return this;
        }

        public IPluginInstaller AddStyle(params string[] styles)
        {
            // Styles are added only to the "EvvilixDefault" sheet; when it is absent nothing
            // changes.
            StyleSheet sheet = (StyleSheet)config.StyleSheets["EvvilixDefault"];
            if (sheet != null)
            {
                foreach (string style in styles)
                {
                    if (!string.IsNullOrEmpty(style))
                    {
                        // An existing style is removed and added again, so it ends up as a new
                        // Style with Selectable set to true.
                        if ((sheet.Styles.ContainsKey(style)))
                        {
                            sheet.Styles.RemoveKey(style);
                        }

                        sheet.Styles.Add(new Style(style) { Selectable = true });
                    }
                }
            }

            return this;
        }

        public IPluginInstaller LoadTemplates(string path)
        {
            // Paths starting with '~' are mapped to a physical folder. An empty path throws at
            // path[0].
            string[] files = Directory.GetFiles(path[0] == '~' ? HostingEnvironment.MapPath(path) : path, "*.htx");

            foreach (string file in files)
            {
                // The file name lists its modules separated by commas, e.g. "basket,checkout.htx"
                // gives ["basket", "checkout"].
                string[] names = Path.GetFileNameWithoutExtension(file).Split(',');
                // Design must have been called first; if CurrentDesign is null this line throws.
                // The design is cut to eight characters, e.g. "SummerSale2" gives template name
                // "ZSummerSa_basket".
                string design = (CurrentDesign.Length > 8 ? CurrentDesign.Substring(0, 8) : CurrentDesign);
                string templateName = "Z" + design + "_" + names[0].ToLower();
                foreach (string moduleName in names)
                {
                    // Module names are upper-cased, and every listed module uploads the same file
                    // under the same template name.
                    Module(moduleName.ToUpper(), (module =>
                    {
                        module.SetTemplate(file, CurrentDesign, null, null, templateName);
                    }));
                }
            }

            return this;
        }

        private Module GetModule(string name)
        {
            // The pattern also fails for an entry that is not a Module, and in that case a new
            // module is added.
            if (!(config.Modules[name] is Module module))
            {
                module = new Module(name, "");
                config.Modules.Add(module);
            }

            return module;
        }

        private void _VerifyModuleIsSet([CallerMemberName] string methodName = null)
        {
            if (CurrentModule == null)
            {
                throw new Exception("Working Module is not set. Use SetModule(name) before using " + methodName);
            }
        }

        public void Dispose()
        {
            // Because Dispose commits, a using block saves the configuration when it ends. The
            // info line below is written whatever Commit reported.
            Commit();
            Logging.LogInfo("Changes commited from PluginInstaller by " + session.User.Name);
            GC.SuppressFinalize(this);
        }
    }
}
