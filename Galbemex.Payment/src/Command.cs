/*
 * Holds a payment command's request and response parameter lists, fills them, and renders them as
 * text. Response text in "name=value&name=value" form enters through SetResponseParameters, which
 * blanks the current values and passes the text to Parse. Parse inserts or updates each pair
 * through CreateResponseParameter. Lookups by name go through the shared m_search field:
 * ParameterExists and FindParameter(list, name) set it before passing the FindParameter predicate
 * to List.Exists or List.Find. AddParameter rejects a name that is already present, while
 * CreateParameter updates an existing entry or appends a new one.
 */
namespace Galbemex.Payment
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Bundles the client value and trace flag passed to each Factory.Create* method.
  /// </summary>
  public struct CParams
  {
    public string Client;
    public bool Trace;

    public CParams(string client, bool trace)
    {
      Client = client;
      Trace = trace;
    }
  }

  public abstract class Command
  {
    private readonly List<Parameter> m_requestParameters;
    private readonly List<Parameter> m_responseParameters;
    /// <summary>
    /// The name the FindParameter predicate compares against; it must be set just before each
    /// Exists or Find call that uses the predicate.
    /// </summary>
    private string m_search;

    protected Command(string genericName, string name)
    {
      Name = name;
      GenericName = genericName;
      m_requestParameters = new List<Parameter>();
      m_responseParameters = new List<Parameter>();
    }

    public string GenericName { get; private set; }
    public string Name { get; private set; }
    public List<Parameter> RequestParameters { get { return m_requestParameters; } }
    public List<Parameter> ResponseParameters { get { return m_responseParameters; } }

    /// <summary>
    /// A null or empty response leaves the current response parameters and their values untouched.
    /// </summary>
    public void SetResponseParameters(string value)
    {
      if (!string.IsNullOrEmpty(value))
      {
        ClearParameters(m_responseParameters);
        Parse(value);
      }
    }

    private static string ToString(IEnumerable<Parameter> parameters)
    {
      StringBuilder sb = new StringBuilder();
      foreach (Parameter parameter in parameters)
      {
        sb.Append(parameter.ToString());
        sb.Append("\r\n");
      }
      return sb.ToString();
    }

    /// <summary>
    /// True when every parameter reports IsOk; an empty list also yields true.
    /// </summary>
    private static bool IsOk(IEnumerable<Parameter> parameters)
    {
      return parameters.All(parameter => parameter.IsOk());
    }

    /// <summary>
    /// Keeps every entry in the list and sets Value to null only on those that pass IsOk(null).
    /// </summary>
    private static void ClearParameters(IEnumerable<Parameter> parameters)
    {
      foreach (Parameter parameter in parameters)
      {
        if (parameter.IsOk(null))
        {
          parameter.Value = null;
        }
      }
    }

    private bool ParameterExists(List<Parameter> parameters, string name)
    {
      m_search = name;
      return parameters.Exists(FindParameter);
    }

    private Parameter FindParameter(List<Parameter> parameters, string name)
    {
      m_search = name;
      return parameters.Find(FindParameter);
    }

    /// <summary>
    /// A null or empty search name matches nothing, so lookups with such a name find no parameter.
    /// </summary>
    private bool FindParameter(Parameter parameter)
    {
      return m_search != null && m_search != string.Empty && m_search.Equals(parameter.Name);
    }

    /// <summary>
    /// Throws ParameterException when a parameter with the same name is already in the list; on
    /// success it returns the same instance it was given.
    /// </summary>
    private Parameter AddParameter(List<Parameter> parameters, Parameter parameter)
    {
      if (ParameterExists(parameters, parameter.Name) == false)
      {
        parameters.Add(parameter);
      }
      else
      {
        throw new Exceptions.ParameterException(string.Format("Parameter '{0}' is already present", parameter.Name));
      }
      return parameter;
    }

    /// <summary>
    /// Updates or inserts by name: an existing entry keeps its identity and takes the new value;
    /// otherwise a new Parameter(name, false) is appended.
    /// </summary>
    private Parameter CreateParameter(List<Parameter> parameters, string name, string value)
    {
      Parameter parameter = FindParameter(parameters, name);
      if (parameter != null)
      {
        parameter.Value = value;
      }
      else
      {
        parameter = new Parameter(name, false) {Value = value};
        parameters.Add(parameter);
      }
      return parameter;
    }

    /// <summary>
    /// Joins the parameters as "name=value" separated by commas, with none after the last. For
    /// three entries count goes 3, 2, 1, so commas follow only the first two, giving "a=1,b=2,c=3".
    /// </summary>
    private static string GetCollection(ICollection<Parameter> parameters)
    {
      int count = parameters.Count;
      StringBuilder sb = new StringBuilder();
      foreach (Parameter parameter in parameters)
      {
        sb.Append(parameter.Name);
        sb.Append("=");
        sb.Append(parameter.Value);
        if (count-- > 1)
        {
          sb.Append(",");
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Split(sep, 2) cuts each piece at its first '=' only, so "status=OK&amp;msg=a=b" yields
    /// status "OK" and msg "a=b"; names and values are trimmed.
    /// </summary>
    protected virtual void Parse(string response)
    {
      char[] seps = {'&'};
      char[] sep = {'='};
      string[] signals = response.Split(seps);
      if (signals.Length == 0) return;
      foreach (string signal in signals)
      {
        try
        {
          string[] pair = signal.Split(sep, 2);
          string name = pair[0].Trim();
          if (string.IsNullOrEmpty(name)) continue;
          // A piece without '=' has no pair[1]; the exception is swallowed by the catch below and
          // that piece is skipped.
          string value = pair[1].Trim();
          CreateResponseParameter(name, value);
        }
        catch
        {
        }
      }
    }

    public void ClearResponseParameter()
    {
    }

    public Parameter AddRequestParameter(Parameter parameter)
    {
      return AddParameter(m_requestParameters, parameter);
    }

    public Parameter AddResponseParameter(Parameter parameter)
    {
      return AddParameter(m_responseParameters, parameter);
    }

    public Parameter CreateRequestParameter(string name, string value)
    {
      return CreateParameter(m_requestParameters, name, value);
    }

    public Parameter CreateResponseParameter(string name, string value)
    {
      return CreateParameter(m_responseParameters, name, value);
    }

    public virtual bool IsRequestOk()
    {
      return IsOk(m_requestParameters);
    }

    public virtual bool IsResponseOk()
    {
      return IsOk(m_responseParameters);
    }

    public virtual string Result()
    {
      return GetCollection(m_responseParameters);
    }

    /// <summary>
    /// Produces a readable dump: a header with the generic and specific names, then the request and
    /// response parameters one per line, each followed by CRLF.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("COMMAND: {0} ({1})", GenericName, Name);
      sb.AppendLine();
      sb.AppendLine(">>>>> REQUEST >>>>>");
      sb.Append(ToString(m_requestParameters));
      sb.AppendLine("<<<<< RESPONSE <<<<<");
      sb.Append(ToString(m_responseParameters));
      return sb.ToString();
    }
  }
}
