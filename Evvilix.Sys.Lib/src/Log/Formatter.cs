/*
 * Output formats for log text, with Default equal to Text.
 */
using System.Xml;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Log
{
    public enum Formatter
    {
        Text,
        Xml,
        Html,
        Default = Text
    }
}
