/*
 * Chooses which rows or position a collection serializes. The later names are aliases: Complete,
 * CompleteBinary and XmlSerialization equal All, and CompleteWithRelations and CurrentRow equal
 * CurrentPosition.
 */
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Collection
{
    public enum DataSerializationMode
    {
        All,
        Deleted,
        Modified,
        CurrentPosition,
        None,
        /// <summary>Added, modified and deleted rows.</summary>
        FullyChanged,
        Complete = All, CompleteBinary = All, CompleteWithRelations = CurrentPosition, XmlSerialization = All,
        CurrentRow = CurrentPosition
    }

}
