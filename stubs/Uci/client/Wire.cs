// Stand-in for the UCI library's transport: one JSON object per line over TCP, shared with stubs/UccServer.
//   client -> server  {"id":n,"op":"login","args":[login,password]}
//                     {"id":n,"op":"call","iface":"UciCallRequests","method":"hold","args":[...]}
//                     {"id":n,"op":"subscribe"|"unsubscribe"|"providesRequests"|"providesEvents","iface":"..."}
//                     {"id":n,"op":"device","method":"answer","args":[callId]}   (the user's phone goes off hook)
//   server -> client  {"re":n,"result":...} or {"re":n,"error":"text","type":"UciIllegalAccessException"[,"code":n]}
//                     {"ev":"UciCallEvents","method":"receiveCallState","args":[...]}
// UCI objects travel as their fields, Java enums as their names, java.util lists as arrays (objects with "$type"),
// dates as milliseconds, java.io.File as {"name","data"(base64)} and is written to a local temp file on arrival.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

[assembly: InternalsVisibleTo("UccServer")]

namespace de.cyteren.integration.uci.v30.client
{
    internal static class Wire
    {
        public const string EventsNamespace = "de.cyteren.integration.uci.java.v30.messages.events";
        public const string RequestsNamespace = "de.cyteren.integration.uci.java.v30.messages.requests";

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new UciBinder(),
            ContractResolver = new UciContractResolver(),
            Converters = { new JavaEnumConverter(), new JavaListConverter(), new JavaValueConverter() },
        });

        /// <summary>The UCI interface (events or requests) of that simple name.</summary>
        public static Type Interface(string ns, string name)
        {
            return typeof(Wire).Assembly.GetType(ns + "." + name);
        }

        public static JArray ToArgs(MethodInfo method, object[] args)
        {
            JArray array = new JArray();
            for (int i = 0; i < args.Length; i++)
                array.Add(args[i] == null ? JValue.CreateNull() : JToken.FromObject(args[i], Serializer));
            return array;
        }

        public static object[] FromArgs(MethodInfo method, JArray args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] result = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                result[i] = args != null && i < args.Count ? args[i].ToObject(parameters[i].ParameterType, Serializer) : null;
            return result;
        }

        public static MethodInfo Method(Type iface, string name)
        {
            return iface?.GetMethods().FirstOrDefault(m => m.Name == name);
        }

        public static JObject Read(TextReader reader)
        {
            string line = reader.ReadLine();
            return line == null ? null : JObject.Parse(line);
        }

        public static void Write(TextWriter writer, JObject message)
        {
            lock (writer)
            {
                writer.Write(message.ToString(Formatting.None) + "\n");
                writer.Flush();
            }
        }
    }

    /// <summary>"$type" names only types of this library and of the java.* stand-in.</summary>
    internal class UciBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = base.BindToType(assemblyName, typeName);
            if (type.Assembly != typeof(Wire).Assembly && type.Assembly != typeof(global::java.util.List).Assembly)
                throw new JsonSerializationException("type not allowed on the UCI wire: " + typeName);
            return type;
        }
    }

    /// <summary>UCI objects (namespace de.cyteren...) are written as all their fields, created without a constructor.</summary>
    internal class UciContractResolver : DefaultContractResolver
    {
        private static bool IsUci(Type t) { return t != null && t.Namespace != null && t.Namespace.StartsWith("de.cyteren."); }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (!IsUci(objectType))
                return base.GetSerializableMembers(objectType);
            List<MemberInfo> members = new List<MemberInfo>();
            for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (IsUci(member.DeclaringType))
                property.Readable = property.Writable = true;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (IsUci(objectType))
            {
                contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            return contract;
        }
    }

    /// <summary>Java enum constants as their names, read back as the one instance of that name.</summary>
    internal class JavaEnumConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return typeof(global::java.lang.Enum).IsAssignableFrom(objectType); }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(((global::java.lang.Enum)value).toString()); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return EnumConstant(objectType, (string)reader.Value) ?? throw new JsonSerializationException("no " + objectType.Name + "." + reader.Value);
        }

        /// <summary>The constant of that name of a Java enum type, null when it has none.</summary>
        public static object EnumConstant(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        }
    }

    /// <summary>java.util lists as JSON arrays; elements keep their type through "$type".</summary>
    internal class JavaListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return typeof(global::java.util.List).IsAssignableFrom(objectType); }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            global::java.util.List list = (global::java.util.List)value;
            writer.WriteStartArray();
            for (int i = 0; i < list.size(); i++)
                serializer.Serialize(writer, list.get(i), typeof(object));
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            global::java.util.List list = objectType == typeof(global::java.util.LinkedList) ? (global::java.util.List)new global::java.util.LinkedList() : new global::java.util.ArrayList();
            foreach (JToken item in JArray.Load(reader))
                list.add(item.Type == JTokenType.Null ? null : item.ToObject<object>(serializer));
            return list;
        }
    }

    /// <summary>java.lang.Boolean/Integer/Long as JSON values, java.util.Date as milliseconds, java.io.File with its content.</summary>
    internal class JavaValueConverter : JsonConverter
    {
        public override bool CanConvert(Type t)
        {
            return t == typeof(global::java.lang.Boolean) || t == typeof(global::java.lang.Integer) || t == typeof(global::java.lang.Long)
                || t == typeof(global::java.util.Date) || t == typeof(global::java.io.File);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case global::java.lang.Boolean b: writer.WriteValue(b.booleanValue()); break;
                case global::java.lang.Integer i: writer.WriteValue(i.intValue()); break;
                case global::java.lang.Long l: writer.WriteValue(l.longValue()); break;
                case global::java.util.Date d: writer.WriteValue(d.getTime()); break;
                case global::java.io.File f:
                    string path = f.getAbsolutePath();
                    // Java's own serialization of java.io.File records only the path. Here the
                    // whole file is read from disk and sent as base64 under its bare file name
                    // instead. A file that cannot be read makes File.ReadAllBytes throw, and the
                    // whole send fails.
                    new JObject { ["name"] = Path.GetFileName(path), ["data"] = Convert.ToBase64String(File.ReadAllBytes(path)) }.WriteTo(writer);
                    break;
            }
        }

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            if (t == typeof(global::java.io.File))
            {
                JObject o = JObject.Load(reader);
                // Each arriving file gets a new directory under the temp path, so two files with
                // the same name do not overwrite each other. The java.io.File returned names this
                // local copy, not the sender's path, and nothing here deletes the directory
                // afterwards.
                string dir = Path.Combine(Path.GetTempPath(), "uci-files", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, (string)o["name"]);
                File.WriteAllBytes(path, Convert.FromBase64String((string)o["data"]));
                return new global::java.io.File(path);
            }
            if (t == typeof(global::java.lang.Boolean))
                return new global::java.lang.Boolean(Convert.ToBoolean(reader.Value));
            if (t == typeof(global::java.lang.Integer))
                return new global::java.lang.Integer(Convert.ToInt32(reader.Value));
            if (t == typeof(global::java.lang.Long))
                return new global::java.lang.Long(Convert.ToInt64(reader.Value));
            return new global::java.util.Date(Convert.ToInt64(reader.Value));
        }
    }
}
