/*
 * Extension methods that let installer code configure a Module through chained calls, each
 * returning the object it was called on. SetProperty, SetText and IncludeModule add an entry only
 * when its name is not yet present, while SetWebAttribute, Menu and MenuItem pass an existing
 * entry to the callback instead of replacing it. SetTemplate maps a site-relative path, uploads
 * the file to the "Templates" file area with a Fusion.Files PutFiles request, and then replaces
 * the module's implementations for that culture and design with one HTX implementation naming the
 * uploaded file. Menu, MenuItem and SubMenuItem build a tree of menus, root items and child items,
 * and link each item back to its menu and parent.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Log;
using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;
using Property = Evvilix.Sys.Lib.Xml.Property;

namespace Evvilix.eShop.Web.Base.Services
{
    public static class FluentConfigurationExtensions
    {
        /// <summary>
        /// Set the Web Attribute on module
        /// </summary>
        /// <param name="module"></param>
        /// <param name="name"></param>
        /// <param name="action"></param>
        /// <example>
        /// _pluginInstaller.Module("MYMODULE", m => m
        ///                           .SetWebAttribute("name", w => w.Value = "value")
        ///                           .SetWebAttribute("name", w => w.SetCaptions(EnumLanguage.enUS, "enUS text")));
        /// </example>
        public static Module SetWebAttribute(this Module module, string name, Action<WebAttribute> action)
        {
            // Either way the callback runs exactly once. An existing attribute is edited in place,
            // and a new one is fully configured by the callback before it is added to the
            // collection.
            if (module.WebAttributes.ContainsKey(name))
            {
                WebAttribute webAttribute = (WebAttribute)module.WebAttributes[name];
                action(webAttribute);
            }
            else
            {
                WebAttribute webAttribute = new WebAttribute(name);
                action(webAttribute);
                module.WebAttributes.Add(webAttribute);
            }

            return module;
        }

        /// <summary>
        ///     Sets the template.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="filePath">The file path full path or relative to root of site e,g ~/templates/mytemplate.htx</param>
        /// <param name="design">The design.</param>
        /// <param name="description">The description.</param>
        /// <param name="culture">Language, e.g en-US</param>
        /// <param name="name">Name of file of be uploaded in eShop database</param>
        /// <exception cref="System.ArgumentNullException">filePath</exception>
        public static Module SetTemplate(this Module module, string filePath, string design = null, string description = null, string culture = null, string name = null)
        {
            // A null or empty path fails before any mapping or file access.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // Only "~/" paths are treated as relative to the site root and mapped to a physical
            // path; any other value is used as given.
            if (filePath.StartsWith("~/"))
            {
                filePath = HostingEnvironment.MapPath(filePath);
            }

            // This value is used only when the file is missing, so the template then names the
            // bare file with its extension, e.g. "C:\t\shop.htx" gives "shop.htx".
            var fileName = Path.GetFileName(filePath);

            if (File.Exists(filePath))
            {
                // After an upload the template refers to the name without extension, e.g. path
                // ".../mytemplate.htx" with no name gives "mytemplate", and name "Zshop_basket"
                // gives "Zshop_basket". An upload error throws here, so the module is left
                // unchanged.
                fileName = _UploadFileToRepository("Templates", filePath, name, "text/plain");
            }
            else
            {
                // A missing file is only logged; the implementation below is still registered with
                // the bare file name.
                Logging.LogError(Severity.Error, "The file " + filePath + " could not be found.");
            }

            _SetTemplate(module, fileName, design, description, culture);
            return module;
        }

        public static Module SetProperty<T>(this Module module, string propertyName, T value)
        {
            // The property collection is created on first use.
            if (module.Props == null)
            {
                module.Props = new PropertyCollection();
            }

            // An existing property keeps its value; calling again with the same name changes
            // nothing.
            if (module.Props.ContainsKey(propertyName))
            {
                return module;
            }

            string dataType;
            // The CLR short type name picks the configuration's type label. For example,
            // SetProperty("Max", 5L) gives "int" and 2.5m gives "decimal", while a bool falls
            // through to "Boolean" and an int? to "Nullable`1".
            switch (typeof(T).Name)
            {
                case "Int32":
                case "Int64":
                    dataType = "int";
                    break;
                case "Double":
                case "Decimal":
                    dataType = "decimal";
                    break;
                case "DateTime":
                    dataType = "datetime";
                    break;
                case "String":
                    dataType = "string";
                    break;
                default:
                    dataType = typeof(T).Name;
                    break;
            }

            // For a null value StringValue stays null.
            module.Props.Add(new Property(propertyName, value)
            {
                DataType = dataType,
                StringValue = value?.ToString()
            });
            return module;
        }

        public static Module SetText(this Module module, string name, string value)
        {
            var textCollection = module.Texts;
            // An existing text is left untouched. A new text gets one value, which is also its
            // default.
            if (textCollection.ContainsKey(name))
            {
                return module;
            }

            var text = new Text(name);
            text.TextValues.Add(new TextValue(value));
            text.TextValues.DefaultText = value;
            textCollection.Add(text);
            return module;
        }

        public static Module IncludeModule(this Module module, string moduleName)
        {
            foreach (IncludeModule includeModule in module.IncludeModules)
            {
                // The comparison is case-insensitive and culture-invariant, so "basket" and
                // "BASKET" count as the same include.
                if (includeModule.Module.Equals(moduleName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return module;
                }
            }

            module.IncludeModules.Add(new IncludeModule(moduleName, null));
            return module;
        }

        public static Module CloneWebattributesFrom(this Module module, params string[] modules)
        {
            // With no source names the module is returned unchanged.
            if (modules.Length == 0)
            {
                return module;
            }

            foreach (string moduleName in modules)
            {
                // Sources are looked up by name in Domain.Configuration.Modules, and names for
                // which the lookup gives null are skipped. Several sources are joined in the order
                // given.
                Module sourceModule = (Module)Domain.Configuration.Modules[moduleName];
                if (sourceModule != null)
                {
                    WebAttributeCollection nyttWebAttributeCollection = sourceModule.WebAttributes.Clone();
                    module.WebAttributes.JoinCollection(nyttWebAttributeCollection);
                }
            }

            return module;
        }

        public static Module Menu(this Module module, string name, Action<Menu> action)
        {
            // A missing menu is created with layout "HorizontalTopRight", an enabled root item
            // "Root", an empty user group string and numbering from "0". It is added to the module
            // before the callback runs, so the callback edits the registered menu.
            var menu = module.Menus[name];
            if (menu == null)
            {
                menu = new Menu(name, "HorizontalTopRight") { RootItem = new MenuItem("Root") { Enabled = true }, UserGroupString = string.Empty, StartNumbering = "0" };
                module.Menus.Add(menu);
                if (action != null)
                {
                    action((Menu)menu);
                }
            }
            else if (action != null)
            {
                // The action may be null in both branches; then the menu is only ensured to exist.
                action(module.Menus[name] as Menu);
            }

            return module;
        }

        public static Menu MenuItem(this Menu menu, string name, Action<MenuItem> action)
        {
            // The item is looked up through the menu's indexer. If it is missing, it is created
            // and registered with SetMenuItem before the callback runs.
            MenuItem rootItem = menu[name];
            if (rootItem == null)
            {
                rootItem = new MenuItem(name);
                menu.SetMenuItem(rootItem);
            }

            // Menu is set before the callback so the callback can read it, and set again
            // afterwards so the item still points to this menu even if the callback reassigned it.
            rootItem.Menu = menu;
            action?.Invoke(rootItem);
            rootItem.Menu = menu;
            // Returning the menu, not the item, lets further MenuItem calls chain at menu level.
            return menu;
        }

        public static MenuItem SubMenuItem(this MenuItem menuItem, string name, Action<MenuItem> action)
        {
            // Only an existing child with this name is reused; otherwise a new child is built. The
            // action is invoked without a null check in both branches.
            MenuItem rootItem = menuItem.GetChild(name);
            if (rootItem == null)
            {
                // Menu and Parent are set before the callback so nested SubMenuItem calls inside
                // it can inherit them. They are set again afterwards in case the callback changed
                // them.
                rootItem = new MenuItem(name)
                {
                    Menu = menuItem.Menu,
                    Parent = menuItem
                };
                action(rootItem);
                rootItem.Menu = menuItem.Menu;
                rootItem.Parent = menuItem;
                // Children is an array, so it is copied into a list, extended and written back as
                // a new array. A null Children is treated as empty, e.g. null becomes a
                // one-element array.
                var tempArray = menuItem.Children;
                var genericList = tempArray?.ToList();
                if (genericList == null)
                {
                    genericList = new System.Collections.Generic.List<MenuItem>();
                }
                var list = genericList;
                list.Add(rootItem);
                menuItem.Children = list.ToArray();
            }
            else
            {
                action(rootItem);
            }

            // Returning the parent item lets sibling SubMenuItem calls chain.
            return menuItem;
        }

        public static MenuItem SetText(this MenuItem menuItem, string value)
        {
            // Any earlier text is replaced by a new Text with a null name.
            menuItem.Text = new Text(null, value);
            return menuItem;
        }

        public static MenuItem SetLink(this MenuItem menuItem, string url, LinkType linkType = LinkType.Url, string name = null, string target = null)
        {
            // Any earlier link is replaced by a new Link built from the name, url and link type.
            menuItem.Link = new Link(name, url, linkType);
            return menuItem;
        }

        private static void _SetTemplate(Module module, string templateName, string design, string description = null, string culture = null)
        {
            // A null description is stored as an empty string.
            var moduleImplementation = new ModuleImplementation()
            {
                Design = design,
                Type = ImplementationType.HTX,
                FileName = templateName,
                Description = description ?? "",
                Culture = culture
            };

            // Matches are collected first and removed in a second loop, so module.Implementations
            // is never changed while it is being enumerated. Each implementation that
            // IsEqualCultureAndDesign reports as matching is dropped before the new one is added.
            var beforeRemove = new System.Collections.Generic.List<ModuleImplementation>();
            foreach (ModuleImplementation implementation in module.Implementations)
            {
                if (implementation.IsEqualCultureAndDesign(culture, design))
                {
                    beforeRemove.Add(implementation);
                }
            }


            foreach (ModuleImplementation removeImplementation in beforeRemove)
            {
                module.Implementations.Remove(removeImplementation);
            }

            module.Implementations.Add(moduleImplementation);
        }

        private static string _UploadFileToRepository(string fileArea, string filePath, string name = null, string doctype = "text/plain")
        {
            // The client, session and repository are taken from Domain at call time, not from the
            // module's own configuration.
            var connection = Domain.Resolve<Evvilix.eShop.Lib.eShopClient>();
            var eShopSession = Domain.Resolve<Evvilix.eShop.Lib.eShopSession>();
            var config = Domain.Configuration;
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                var fileName = Path.GetFileName(filePath);
                // An explicit name wins over the file's own name. Its extension is stripped for
                // the attachment name and for the returned value, e.g. name "Zshop_basket.htx"
                // yields "Zshop_basket".
                string fullName = name ?? fileName ?? "";
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullName);
                // Both branches open the file read-only.
                FileStream fileContents = fileInfo.Extension.ToLowerInvariant().EndsWith("htx") ? File.OpenRead(fileInfo.FullName) : fileInfo.OpenRead();
                var body = new MessageBody
                {
                    ["repository"] = config.GeneralConfiguration.Repository,
                    ["filearea"] = fileArea
                };
                var attachments = new MessageAttachments();
                using (var attachment = new StreamAttachment(fullName, fileContents, true))
                {
                    attachment["name"] = fileNameWithoutExtension;
                    attachment["doctype"] = doctype;
                    // The uploader is recorded as the session user's name with the suffix "
                    // (PluginInstaller)".
                    attachment["lastupdateby"] = eShopSession.User.Name + " (PluginInstaller)";
                    attachments.AddAttachment(attachment);
                    var message = connection.SendRequestMessage(body, "Fusion.Files", "PutFiles", 60000, attachments);
                    // An error in the reply head becomes an exception, so SetTemplate stops before
                    // registering the template.
                    if (message.Head.ErrorMessage != null)
                    {
                        throw new Exception(message.Head.ErrorMessage);
                    }
                }

                return fileNameWithoutExtension;
            }

            // Null is returned only when the file does not exist; SetTemplate calls this only
            // after checking that it does.
            return null;
        }
    }
}
