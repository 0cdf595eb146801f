/*
 * Finds a payment provider's factory through MEF, scanning the assemblies in the directory that
 * holds this assembly.
 */
namespace Galbemex.Payment
{
  using System;
  using System.ComponentModel.Composition.Hosting;
  using System.IO;
  using System.Reflection;
  using Exceptions;
  using Interfaces;
  using Trace = System.Diagnostics.Trace;

  internal static class Manager
  {
    private static CompositionContainer _compositionContainer;

    private static CompositionContainer CompositionContainer
    {
      get
      {
        // Built lazily on first use. The CodeBase URI is converted to a local path, and the
        // application base directory is used when that path has no directory part.
        if (_compositionContainer == null)
        {
          Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
          _compositionContainer =
            new CompositionContainer(new DirectoryCatalog(Path.GetDirectoryName(uri.LocalPath) ?? AppDomain.CurrentDomain.BaseDirectory));
        }
        return _compositionContainer;
      }
    }

    public static IFactory CreateFactory(string psp, bool trace)
    {
      try
      {
        // The contract name is the psp string. Any failure, including no matching export, is
        // logged and rethrown as ExecuteException with the original as the inner exception.
        Factory factory = CompositionContainer.GetExportedValue<Factory>(psp);
        Trace.WriteLineIf(trace && factory != null, string.Format("Factory class '{0}' created", factory));
        return factory;
      }
      catch (Exception e)
      {
        Trace.WriteLine(string.Format("Loading assembly Payment.{0} failed. {1}", psp, e.Message));
        throw new ExecuteException(string.Format("Loading assembly Payment.{0} failed", psp), e);
      }
    }
  }
}
