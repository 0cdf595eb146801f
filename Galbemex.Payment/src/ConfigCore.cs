/*
 * Loads an exe-style configuration file from a given path and keeps it in m_configuration. That
 * object serves reads and writes of app settings, saving, exporting and importing. The constructor
 * loads the file at once. Save and Import bracket their writes with the virtual Encrypt hook,
 * called with true before writing and false after; the base leaves that hook empty.
 */
namespace Galbemex.Payment
{
  using System;
  using System.Configuration;
  using System.IO;

  public abstract class ConfigCore
  {
    protected string m_config;
    protected Configuration m_configuration;

    protected ConfigCore(string config)
    {
      m_config = config;
      GetConfig();
    }

    protected virtual void Encrypt(bool encrypt)
    {
    }

    private Configuration GetConfig()
    {
      return GetConfig(false);
    }

    private static Configuration GetConfig(string config)
    {
      if (File.Exists(config) == false)
      {
        throw new Exceptions.ExecuteException("The config file '" + config + "' does not exist");
      }
      return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap {ExeConfigFilename = config},
                                                             ConfigurationUserLevel.None);
    }

    /// <summary>
    /// Reloads from m_config when nothing is loaded yet or reset is true, then calls Encrypt(false)
    /// on the fresh configuration.
    /// </summary>
    public Configuration GetConfig(bool reset)
    {
      if (m_configuration == null || reset)
      {
        m_configuration = GetConfig(m_config);
        Encrypt(false);
      }
      return m_configuration;
    }

    public string GetAppSetting(string key)
    {
      if (m_configuration.AppSettings.Settings[key] != null)
      {
        return m_configuration.AppSettings.Settings[key].Value;
      }
      return null;
    }

    /// <summary>
    /// The key must already exist in appSettings; this only changes the value of an existing entry.
    /// </summary>
    public void SetAppSetting(string key, string value)
    {
      m_configuration.AppSettings.Settings[key].Value = value;
    }

    public void Save()
    {
      if (m_configuration == null) return;
      Encrypt(true);
      // Full: Mono's default (Modified) mode writes only the changed elements of a section and
      // drops the others from the file.
      m_configuration.Save(ConfigurationSaveMode.Full);
      Encrypt(false);
    }

    public void Export(string fileName)
    {
      if (m_configuration != null)
      {
        m_configuration.SaveAs(fileName, ConfigurationSaveMode.Full);
      }
    }

    /// <summary>
    /// The steps run in this order: back up the current configuration as
    /// "&lt;config&gt;.save.&lt;yyyyMMddHHmmss&gt;", load the import file, run Encrypt(true), write
    /// it over m_config, then reload with GetConfig(true). A missing import file throws
    /// ExecuteException before the m_config file is touched.
    /// </summary>
    public void Import(string fileName)
    {
      if (m_configuration != null)
      {
        string now = DateTime.Now.ToString("yyyyMMddHHmmss");
        m_configuration.SaveAs(string.Format("{0}.save.{1}", m_config, now), ConfigurationSaveMode.Full);
        m_configuration = GetConfig(fileName);
        Encrypt(true);
        // SaveAs over an existing file does not truncate it under Mono.
        File.Delete(m_config);
        m_configuration.SaveAs(m_config, ConfigurationSaveMode.Full);
        GetConfig(true);
      }
    }
  }
}
