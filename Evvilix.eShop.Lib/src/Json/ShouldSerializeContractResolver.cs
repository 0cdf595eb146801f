/*
 * Builds Json.NET property contracts that skip every member marked with XmlIgnore, or declared on
 * a type carrying that attribute, so JSON output leaves out the same members XML serialization
 * leaves out; all other properties get the default contract.
 */
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evvilix.eShop.Lib.Json
{
    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        public static readonly ShouldSerializeContractResolver Instance = new ShouldSerializeContractResolver();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            if (member.GetCustomAttribute<XmlIgnoreAttribute>() != null  ||
                property.DeclaringType.GetCustomAttribute<XmlIgnoreAttribute>() != null )
            {
                // The property stays in the contract, but this predicate rejects every instance,
                // so it is never written.
                property.ShouldSerialize = instance =>
                {
                    return false;
                };
                return property;
            }
            return base.CreateProperty(member, memberSerialization);
        }
    }
}
