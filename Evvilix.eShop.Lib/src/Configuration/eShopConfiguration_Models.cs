using System;
using System.Globalization;
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Managest loaded UI modules.
    /// </summary>
    [Serializable]
    public class IncludeModule : Sys.Lib.IGuidSupport
    {
        private bool m_enabled;
        private string m_design = null;
        private string m_module;
        private string m_guid = System.Guid.NewGuid().ToString();
        private PropertyCollection m_props = new PropertyCollection();
        /// <summary>
        /// Creates an empty instance of <see cref="IncludeModule"/>.
        /// </summary>
        public IncludeModule()
        {
        }
        /// <summary>
        /// Creates an instance of <see cref="IncludeModule"/>.
        /// </summary>
        /// <param name="name"><see cref="String"/> object representing name of the loaded module.</param>
        /// <param name="design"><see cref="String"/> object representing name of the design used by the loaded module.</param>
        public IncludeModule(string name, string design)
        {
            m_module = name;
            m_design = design;
            m_enabled = true;
        }

        [XmlIgnore]
        public string UniqueId
        {
            get { return m_guid; }
        }
        /// <summary>
        /// Gets or sets a name of the module in the format: &lt;Establishment&gt;.&lt;Category&gt;.&lt;Name&gt;.
        /// </summary>
        [XmlAttribute]
        public string Module
        {
            get { return m_module; }
            set { m_module = Utilities.SetString(value); }
        }
        /// <summary>
        /// Gets or sets the state of the module.
        /// </summary>
        [XmlAttribute]
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// Gets or sets a name of the design used by the module.
        /// </summary>
        [XmlAttribute(AttributeName = "Design")]
        public string Design
        {
            get { return m_design; }
            set { m_design = value; }
        }

        /// <summary>
        /// Gets or sets additional module properties.
        /// </summary>
        /// <remarks>
        /// <see cref="PropertyCollection"/> object could be used to store a number of required preperties.
        /// </remarks>
        [XmlArray(ElementName = "Props"), XmlArrayItem(ElementName = "Prop", Type = typeof(Property))]
        public PropertyCollection Props
        {
            get { return m_props; }
            set { m_props = value; }
        }

        #region IGuidSupport Members

        [XmlIgnore]
        public string Guid
        {
            get	{ return m_guid;}
            set	{ m_guid = value;}
        }

        #endregion
         
        public bool IsOverlapping(IncludeModule im)
        {
            // Modules overlap only when the names match ignoring case, both are enabled and the
            // designs match ignoring case, where two null designs also count as a match.
            if (im != null && Module != null)
            {
                if (string.Compare(im.Module, Module, true, CultureInfo.InvariantCulture) == 0)
                {
                    if (Enabled == true && im.Enabled == true)
                    {
                        if (string.Compare(Design, im.Design, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Merge the specified module settings.
        /// </summary>
        /// <param name="joinIncludeModule"><see cref="IncludeModule"/> object containing module settings to be merged.</param>
        public void Join(IncludeModule joinIncludeModule)
        {    
            if (joinIncludeModule != null && joinIncludeModule.Module != null)
            {
                // A module with a different name is ignored, so Join only merges settings of the
                // same module.
                if (string.Compare(Module, joinIncludeModule.Module, true, CultureInfo.InvariantCulture) == 0)
                {
                    Enabled = joinIncludeModule.Enabled;
                    // A null design in the merged module keeps the current design.
                    Design = joinIncludeModule.Design ?? m_design;
                    Props.Join(joinIncludeModule.Props);
                }
            }
        }

        public IncludeModule Diff(IncludeModule sysobj)
        {
            if (sysobj != null)
            {
                if (!IsEqual(sysobj))
                {
                    IncludeModule diff = new IncludeModule();
                    diff.Module = Module;
                    
                    // Enabled is always copied because false cannot be told apart from "not set".
                    diff.Enabled = Enabled;
                    if (Design != null)
                    {
                        if(string.Compare(Design, sysobj.Design, true, CultureInfo.InvariantCulture) != 0 )
                            diff.Design = Design;
                    }

                    diff.Guid = Guid;
                    diff.Props = Props.Diff(sysobj.Props);
                    return diff;
                }
                return null;
            }
            
            // With no system object the whole module is the difference, returned as a copy.
            return Clone();
        }

        public IncludeModule Clone()
        {
            IncludeModule imclone = new IncludeModule();
            imclone.Module = Module;
            imclone.Design = Design;
            imclone.Props = Props.Clone();
            imclone.Enabled = Enabled;

            // The clone keeps the same Guid, so GetObjectByGuid finds the copy under the same id.
            imclone.Guid = Guid;
            return imclone;
        }

        public bool IsEqual(object obj)
        {
            IncludeModule omi = obj as IncludeModule;
            if (omi != null && 
                string.Compare(Module, omi.Module, true, CultureInfo.InvariantCulture) == 0 &&
                string.Compare(Design, omi.Design, true, CultureInfo.InvariantCulture) == 0 &&
                Props.IsEqual(omi.Props) &&
                Enabled == omi.Enabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This function retrievs an isolated option object, such as, a <see cref="IncludeModule"/> object, and others.
        /// It allows fine grain isolation of a specific object.
        /// </summary>
        /// <param name="guid">A unique identified of the <see cref="IncludeModule"/> object.</param>
        /// <returns>an object with the avarage specified Guid.</returns>
        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;
            else
                return Props.GetObjectByGuid(guid);
        }
    }

    /// <summary>
    /// This class provides a smart strongly typed collection of <see cref="IncludeModule"/>.
    /// </summary>
    [Serializable]
    public class IncludeModuleCollection : SmartCollection, Sys.Lib.IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString(); 

        /// <summary>
        /// Creates new instance of <see cref="IncludeModuleCollection"/> and initializes it.
        /// </summary>
        public IncludeModuleCollection(bool synchronized) : base(typeof(IncludeModule), "UniqueId", false, synchronized)
        {
        }
        public IncludeModuleCollection() : base(typeof(IncludeModule), "UniqueId", false, true)
        {
        }

        #region IGuidSupport Members
        [XmlIgnore]
        public string Guid
        {
            get	{ return m_Guid;}
            set	{ m_Guid = value;}
        }

        #endregion 

        public IncludeModule GetEnabledIncludeModuleForDesign(string design)
        {
            // The search first looks for an enabled module with the given design, ignoring case.
            // If none is found, or no design is given, it falls back to the first enabled module
            // with no design.
            if (design != null && design.Length > 0)
            {
                for (int i = 0; i < Count; i++)
                {
                    IncludeModule im = (IncludeModule)this[i];
                    if (im.Enabled == true && im.Design != null && string.Compare(im.Design, design, true, CultureInfo.InvariantCulture) == 0)
                    {
                        return im;
                    }
                }
            }
            
            for (int i = 0; i < Count; i++)
            {
                IncludeModule im = (IncludeModule)this[i];
                if (im.Design == null && im.Enabled)
                {
                    return im;
                }
            }

            return null;
        }

        public IncludeModule GetExact(string module, string design)
        {
            foreach (IncludeModule im in this)
            {
                // Module and design both match ignoring case, and a null design only matches a
                // module whose design is also null.
                if (string.Compare(im.Module, module, true, CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(im.Design, design, true, CultureInfo.InvariantCulture) == 0)
                {
                    return im;
                }
            }
            return null;
        }

        /// <summary>
        /// Merge the specified IncludeModule collection to UI Modules collection
        /// </summary>
        /// <param name="joinIncludeModuleColl"><see cref="IncludeModuleCollection"/> object containing list of UI modules to be merged.</param>
        public void Join(IncludeModuleCollection joinIncludeModuleColl)
        {
            if(joinIncludeModuleColl != null)
            {
                foreach(IncludeModule im in joinIncludeModuleColl)
                {
                    // A module with the same name and design is merged in place; otherwise the
                    // incoming instance itself is added, so both collections then share it.
                    IncludeModule imInstance = this.GetExact(im.Module, im.Design);
                    if(imInstance != null)
                        imInstance.Join(im);
                    else
                        this.Add(im);
                }
            }
        }

        public IncludeModuleCollection Diff(IncludeModuleCollection syscoll)
        {
            if (syscoll != null)
            {
                IncludeModuleCollection diff = new IncludeModuleCollection();
                foreach (IncludeModule im in this)
                {
                    // A module missing from the system collection is added to the difference as a
                    // clone; an equal one is left out.
                    IncludeModule sysim = syscoll.GetExact(im.Module, im.Design);
                    if (sysim != null)
                    {
                        IncludeModule d = im.Diff(sysim);
                        if(d != null)
                            diff.Add(d);
                    }
                    else
                    {
                        diff.Add(im.Clone());
                    }
                }
                
                diff.Guid = Guid;
                return diff;
            }
            return Clone();
        }

        public IncludeModuleCollection Clone()
        {
            IncludeModuleCollection iclone = new IncludeModuleCollection();

            foreach (IncludeModule im in this)
            {
                iclone.Add(im.Clone());
            }

            iclone.Guid = Guid;
            return iclone;
        }

        public bool IsEqual(object obj)
        {
            IncludeModuleCollection omc = obj as IncludeModuleCollection;
            if (omc != null)
            {
                // Equal counts are needed, and each module must then find an equal match by name
                // and design in the other collection.
                if (this.Count == omc.Count)
                {
                    foreach (IncludeModule im in this)
                    {
                        if (!im.IsEqual(omc.GetExact(im.Module, im.Design)))
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function retrievs an isolated option object, such as, a <see cref="IncludeModuleCollection"/> object, and others.
        /// It allows fine grain isolation of a specific <see cref="IncludeModule"/> object.
        /// </summary>
        /// <param name="guid">A unique identified of the <see cref="IncludeModuleCollection"/> object.</param>
        /// <returns>an object with the avarage specified Guid.</returns>
        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;

            foreach (IncludeModule im in this)
            {
                object res = im.GetObjectByGuid(guid);
                if (res != null)
                    return res;
            }

            return null;
        }
    }
}
