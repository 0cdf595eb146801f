/*
 * Keeps one configuration for the whole process, loaded from "Payment.config" in the application
 * path.
 */
namespace Galbemex.Payment
{
  using System.IO;
  using Base;

  public class PaymentConfig : ConfigCore
  {
    private static PaymentConfig m_instance;
    private static readonly object syncLock = new object();

    private PaymentConfig(string config) : base(config)
    {
    }

    /// <summary>
    /// Double-checked locking: the second null test inside the lock stops two threads from each
    /// creating an instance.
    /// </summary>
    public static PaymentConfig GetConfig()
    {
      if (m_instance == null)
      {
        lock (syncLock)
        {
          if (m_instance == null)
          {
            m_instance = new PaymentConfig(Path.Combine(Utilities.GetApplicationPath(), "Payment.config"));
          }
        }
      }
      return m_instance;
    }
  }
}
