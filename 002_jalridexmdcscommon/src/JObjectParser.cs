using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalridex.mdcs.common
{
    public static class JObjectParser
    {
        /// <summary>
        /// Walks every token under jToken and rewrites each "$type" value found in typeDictionary;
        /// a null root is a no-op, and values with no matching key are left unchanged.
        /// </summary>
        public static void ReplaceTypes(JToken jToken, IDictionary<string, string> typeDictionary)
        {
            if (jToken != null)
            {
                // Call ReplacePropertyValue for each JSON Token matching the pattern (the pattern, defined as a lambda expression, locates the pattern "$type" : "someValue")
                jToken.ForEach(e =>
                {
                    // The cast assumes the token passed in by ForEach has a "$type" entry holding
                    // a JValue.
                    JValue typeJValue = (JValue)e["$type"];

                    // If the pattern "$type" : "someValue" is matched, and the "someValue" can be replaced according to typeDictionary (typeDictionary contains any rule "from" - "to")
                    string jTokenTypeValue = typeJValue.Value<string>();
                    if (jTokenTypeValue != null && typeDictionary.ContainsKey(jTokenTypeValue))
                    {
                        // Perform the actual replacement: "$type" : "from" becomes "$type" : "to"
                        typeJValue.Value = typeDictionary[jTokenTypeValue];
                    }
                });
            }
        }

        public static void ReplacePropertyValue(JProperty property, IDictionary<string, string> typeDictionary)
        {
            if (property == null)
            {
                return;
            }
            // The whole value is compared as its ToString() text, so only an exact key match in
            // typeDictionary is replaced.
            string propertyValue = property.Value.ToString();
            if (typeDictionary.ContainsKey(propertyValue))
            {
                property.Value = typeDictionary[propertyValue];
            }
        }

        public static JObject Parse(string jsonToParse)
        {
            return JObject.Parse(jsonToParse);
        }

        public static JToken GetProperty(JObject configJObject, string property)
        {
            return configJObject[property];

        }

        /// <summary>
        /// The target property must already hold a JObject; "$type" is inserted first so the type
        /// marker comes before the other members.
        /// </summary>
        public static void AddType(JToken currentJToken, string property, string value)
        {
            ((JObject)currentJToken[property]).AddFirst(new JProperty("$type", value));
        }

        public static JProperty GetPropertyType(JToken currentJToken, string property)
        {
            JObject currentProperty = (JObject)currentJToken[property];
            // A missing property indexes to null, so null is returned instead of looking up
            // "$type".
            if (currentProperty != null)
            {
                return currentProperty.Property("$type");
            }
            return null;

        }

        //This function creates and adds a type attribute in a JObject for System.Object types
        public static JObject ApplyTypeToJObject(System.Object value, JsonSerializer serializer)
        {
            JObject serializedTarget = new JObject();
            System.Type type = value.GetType();

            // The marker is "FullName, AssemblyName", for example "Ns.Foo, MyAssembly", without
            // version or culture.
            serializedTarget.Add("$type", type.FullName + ", " + type.Assembly.GetName().Name);
            foreach (var property in type.GetProperties())
            {
                if (!property.CanRead)
                {
                    continue;
                }

                object propertyValue = property.GetValue(value, null);
                // add check property if exists in serializedTarget 
                if (serializedTarget[property.Name] == null)
                {
                    // Null property values are written as an explicit JSON null rather than left
                    // out.
                    serializedTarget.Add(property.Name, propertyValue != null ? JToken.FromObject(propertyValue, serializer) : JToken.FromObject(JValue.CreateNull(), serializer));
                }
            }

            return serializedTarget;
        }
    }
}
