/*
 * Parses an "&"-separated parameter string into a case-insensitive map from names to values and
 * answers lookups, falling back to the DEFAULT entry.
 */
namespace Galbemex.Payment
{
  using System.Collections.Generic;
  using System.Linq;
  using Exceptions;

  public class InternalRef
  {
    private readonly Dictionary<string, string> m_dictionary;

    public InternalRef(string parameterString)
    {
      m_dictionary = GetDictionary(parameterString);
      if (m_dictionary == null)
      {
        throw new ParameterException("InternalRef parameter is empty");
      }
    }

    public Dictionary<string, string> GetParameters() { return m_dictionary; }

    /// <summary>
    /// Treats a missing name and an empty value alike, returning null for both.
    /// </summary>
    public string GetParameter(string parameter)
    {
      string value;
      return m_dictionary.TryGetValue(parameter, out value) && !string.IsNullOrEmpty(value) ? value : null;
    }

    private string GetDefaultParameter()
    {
      return GetParameter("DEFAULT");
    }

    public string GetParameterOrDefault(string parameter)
    {
      return GetParameter(parameter) ?? GetDefaultParameter();
    }

    /// <summary>
    /// Returns the value of the first name, in argument order, whose value is non-empty; otherwise
    /// it returns DEFAULT, which may itself be null.
    /// </summary>
    public string GetParameterOrDefault(params string[] parameters)
    {
      return parameters.Select(parameter => new { name = parameter, value = GetParameter(parameter) })
                       .Where(a => !string.IsNullOrEmpty(a.value))
                       .Select(a => a.value)
                       .FirstOrDefault() ?? GetDefaultParameter();
    }

    /// <summary>
    /// Example "x&amp;a=1&amp;y&amp;A=2": x becomes DEFAULT, a gets "1", y becomes NAME1, and A=2
    /// is dropped because names compare ignoring case and the first one wins. Returns null when the
    /// string is blank or has no non-blank pieces; the constructor turns that into
    /// ParameterException.
    /// </summary>
    private static Dictionary<string, string> GetDictionary(string parameterString)
    {
      if (string.IsNullOrEmpty(parameterString) || parameterString.Trim().Length == 0)
      {
        return null;
      }
      Dictionary<string, string> parameters = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
      int count = 0;
      string[] splits = parameterString.Split('&');
      foreach (string split in splits)
      {
        if (string.IsNullOrEmpty(split) || split.Trim().Length <= 0) continue;
        int i = split.IndexOf('=');
        string name, value;
        if (i >= 0)
        {
          name = split.Substring(0, i).Trim();
          // A piece such as "a=" gives a an empty value.
          value = (i + 1) < split.Length ? split.Substring(i + 1).Trim() : string.Empty;
        }
        else
        {
          name = (count == 0) ? "DEFAULT" : "NAME" + count;
          value = split.Trim();
          count++;
        }
        if (!parameters.ContainsKey(name))
        {
          parameters.Add(name, value);
        }
      }
      return (parameters.Count > 0) ? parameters : null;
    }
  }
}
