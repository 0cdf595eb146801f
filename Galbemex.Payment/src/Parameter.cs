/*
 * Holds one named request parameter and tracks, as bit flags, whether a value was given, whether
 * it is required and whether it was marked failed. Setting Value runs the overridable IsOk(string)
 * check, and IsOk() combines the flags into one verdict.
 */
namespace Galbemex.Payment
{
  using System.Text;
  using System.Web;
  using Exceptions;

  /// <summary>
  /// Status is a bit set: OK (value given), MANDATORY, FAILED. IsOk fails on FAILED, else passes
  /// when optional, else needs OK.
  /// </summary>
  public class Parameter
  {
    private const int FAILED = 4;
    private const int MANDATORY = 2;
    private const int OK = 1;
    private readonly string m_name;
    private int m_status;
    private string m_value;

    public Parameter(string name) : this(name, "", true)
    {
    }

    public Parameter(string name, string value) : this(name, value, true)
    {
    }

    public Parameter(string name, bool mandatory) : this(name, "", mandatory)
    {
    }

    public Parameter(string name, string value, bool mandatory)
    {
      m_name = name;
      m_value = value;
      // No flag for a given value yet, so a mandatory parameter fails IsOk() until Value is set,
      // even though the shorter constructors store "".
      m_status = 0;
      if (mandatory)
      {
        m_status |= MANDATORY;
      }
    }

    public string Name
    {
      get { return m_name; }
    }

    public virtual string Value
    {
      get { return m_value; }
      // The value is URL-decoded before validation, so "a%20b" is stored as "a b".
      set
      {
        value = HttpUtility.UrlDecode(value);
        if (!IsOk(value))
        {
          throw new ParameterException(string.Format("Parameter '{0}' has an invalid value '{1}'", m_name, value));
        }
        // An empty string marks the parameter as given but keeps the previous m_value. Only null
        // clears the value and resets both the OK and FAILED flags.
        if (!string.IsNullOrEmpty(value))
        {
          m_value = value;
          m_status |= OK;
        }
        else if (value != null)
        {
          m_status |= OK;
        }
        else
        {
          m_value = null;
          m_status &= ~OK;
          m_status &= ~FAILED;
        }
      }
    }

    public void Failed()
    {
      // FAILED is cleared only by setting Value to null; assigning a non-null value leaves it set.
      m_status |= FAILED;
    }

    public virtual bool IsOk(string value)
    {
      // The base check accepts everything. An override that returns false makes the setter throw
      // before any field changes.
      return true;
    }

    public virtual bool IsOk()
    {
      if ((m_status & FAILED) == FAILED)
      {
        return false;
      }
      if ((m_status & MANDATORY) != MANDATORY)
      {
        return true;
      }
      return ((m_status & OK) == OK);
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("PARAMETER: ");
      sb.Append(m_name);
      sb.Append("=");
      sb.Append(m_value == null ? "<null>" : (m_value == string.Empty ? "<empty>" : m_value));
      sb.Append(" (Status=");
      // FAILED is checked first, matching the order used by IsOk().
      sb.Append((m_status & FAILED) == FAILED ? "failed" : (m_status & OK) == OK ? "ok" : "nok");
      sb.Append((m_status & MANDATORY) != MANDATORY ? ", not mandatory" : "");
      sb.Append(")");
      return sb.ToString();
    }
  }
}
