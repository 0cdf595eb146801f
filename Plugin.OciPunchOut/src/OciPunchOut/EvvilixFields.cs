/*
 * Maps one OCI field name (Key) to a value source (Value, read according to Target), with an
 * optional truncation length and a fallback default, and is stored in the JSON config.
 */
using System;

namespace Plugin.OciPunchOut;

[Serializable]
public class EvvilixFields
{
    public EvvilixFields()
    {
    }

    public EvvilixFields(string _Key, string _Value)
    {
        Key = _Key;
        Value = _Value;
    }

    public string Key { get; set; }

    public int MaxLength { get; set; }

    public EvvilixFieldTarget Target { get; set; }

    public string Value { get; set; }

    public string DefaultValue { get; set; }
}
