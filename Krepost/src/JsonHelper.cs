using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Writes and reads the package manifests and change-set files as JSON. The classes are laid out
/// for XML serialization, so the same members are written: public fields and read/write
/// properties, without those marked [XmlIgnore]. Classes may keep their parameterless
/// constructor private.
/// </summary>
public static class JsonHelper
{
    private sealed class XmlLayoutResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            PropertyInfo info = member as PropertyInfo;
            if (member.IsDefined(typeof(XmlIgnoreAttribute), true) || (info != null && (info.GetSetMethod() == null || info.GetGetMethod() == null)))
            {
                property.Ignored = true;
            }
            return property;
        }
    }

    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
    {
        ContractResolver = new XmlLayoutResolver(),
        ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
        Formatting = Formatting.Indented
    };

    public static string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value, settings);
    }

    public static T ReadObject<T>(string text)
    {
        return JsonConvert.DeserializeObject<T>(text, settings);
    }
}
