/*
 * Writes a DataRow as one JSON object with a property for each column of its table, and cannot
 * read one back. Property names go through the serializer's contract resolver when it is a
 * DefaultContractResolver, so its naming strategy applies. Otherwise the column name is used as
 * is.
 */
using System;
using System.Data;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Plugin.SqlQuery;

public class DataRowConverter : JsonConverter<DataRow>
{
    public override DataRow ReadJson(JsonReader reader, Type objectType, DataRow? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        throw new NotImplementedException($"{this} is only implemented for writing.");
    }

    public override void WriteJson(JsonWriter writer, DataRow row, JsonSerializer serializer)
    {
        var table = row.Table;
        if (table == null)
        {
            throw new JsonSerializationException("no table");
        }

        writer.WriteStartObject();

        foreach (DataColumn column in row.Table.Columns)
        {
            var value = row[column];

            // Under NullValueHandling.Ignore, null and DBNull.Value cells are left out completely,
            // property name included. Under any other setting every column is written.
            if (serializer.NullValueHandling != NullValueHandling.Ignore || (value != null && value != DBNull.Value))
            {
                writer.WritePropertyName(serializer.ContractResolver is DefaultContractResolver resolver ? resolver.GetResolvedPropertyName(column.ColumnName) : column.ColumnName);

                serializer.Serialize(writer, value);
            }
        }

        writer.WriteEndObject();
    }
}
