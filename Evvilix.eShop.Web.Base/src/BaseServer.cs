/*
 * Base server type whose virtual members default to supporting nothing: no data components, no
 * routines, no page-to-routine mapping, and a plain routine object bound to this server. Derived
 * servers override the lookups they need. Disposal follows the standard pattern, with the
 * finalizer passing false and explicit Dispose suppressing finalization.
 */
using System;

namespace Evvilix.eShop.Web.Base;

public class BaseServer : IDisposable
{
    public Main MainClass => Domain.MainClass;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public override string ToString()
    {
        return "BaseServer";
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    ~BaseServer()
    {
        Dispose(false);
    }

    public virtual BaseDataClass GetDataComponent(ComponentID compId)
    {
        return null;
    }

    /// <summary>
    /// Name lookup goes through NameToComponentId and then the virtual ComponentID overload, so
    /// unless a subclass overrides both, it returns null.
    /// </summary>
    public BaseDataClass GetDataComponent(string component)
    {
        return GetDataComponent(NameToComponentId(component));
    }

    public virtual bool IsSupportedRoutine(string routine)
    {
        return false;
    }

    public virtual BaseRoutineClass GetRoutineComponent(string routine)
    {
        return new BaseRoutineClass(this);
    }

    protected virtual ComponentID NameToComponentId(string component)
    {
        return ComponentID.None;
    }

    public virtual bool IsSupportedComponent(string component)
    {
        return false;
    }

    public virtual void OnChangeLanguage(string culture)
    {
    }

    public virtual void OnLogonUser()
    {
    }

    public virtual void LoadRoutineClasses()
    {
    }

    public virtual string GetRoutineNameForPage(string page)
    {
        return null;
    }
}
