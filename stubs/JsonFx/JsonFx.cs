// Stand-in for JsonFx as bundled with the A* Pathfinding Project (Pathfinding.Serialization.JsonFx): reads and writes
// public fields and read-write properties by handing on to Newtonsoft.Json; JsonFx type converters are wrapped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NJ = Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type t);
        public abstract Dictionary<string, object> WriteJson(Type type, object value);
        public abstract object ReadJson(Type type, Dictionary<string, object> value);

        protected float CastFloat(object o) => o == null ? 0f : System.Convert.ToSingle(o, CultureInfo.InvariantCulture);
    }

    public abstract class JsonSettings
    {
        readonly List<JsonConverter> _converters = new List<JsonConverter>();

        public void AddTypeConverter(JsonConverter converter) => _converters.Add(converter);

        internal NJ.JsonSerializerSettings ToNewtonsoft(bool prettyPrint)
        {
            var settings = new NJ.JsonSerializerSettings
            {
                ContractResolver = new Resolver(),
                ObjectCreationHandling = NJ.ObjectCreationHandling.Replace,
                Formatting = prettyPrint ? NJ.Formatting.Indented : NJ.Formatting.None
            };
            settings.Converters.Add(new StringEnumConverter());
            foreach (var converter in _converters) settings.Converters.Add(new Wrapper(converter));
            return settings;
        }

        sealed class Wrapper : NJ.JsonConverter
        {
            readonly JsonConverter _inner;

            public Wrapper(JsonConverter inner) { _inner = inner; }

            public override bool CanConvert(Type objectType) => _inner.CanConvert(objectType);

            public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer) =>
                serializer.Serialize(writer, _inner.WriteJson(value.GetType(), value));

            public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer) =>
                _inner.ReadJson(objectType, serializer.Deserialize<Dictionary<string, object>>(reader));
        }

        // As JsonFx: public fields, and properties only when they can be both read and written; a property whose
        // getter throws is left out.
        sealed class Resolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (!(member is PropertyInfo)) return property;
                property.Ignored |= !property.Readable || !property.Writable;
                var getter = property.ValueProvider;
                property.ShouldSerialize = o =>
                {
                    try
                    {
                        getter.GetValue(o);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                };
                return property;
            }
        }
    }

    public class JsonReaderSettings : JsonSettings { }

    public class JsonWriterSettings : JsonSettings
    {
        public bool PrettyPrint { get; set; }
    }

    public class JsonReader
    {
        readonly TextReader _input;
        readonly JsonReaderSettings _settings;

        public JsonReader(TextReader input, JsonReaderSettings settings = null)
        {
            _input = input;
            _settings = settings ?? new JsonReaderSettings();
        }

        public JsonReader(Stream input, JsonReaderSettings settings = null) : this(new StreamReader(input), settings) { }

        public object Deserialize(Type type) => NJ.JsonConvert.DeserializeObject(_input.ReadToEnd(), type, _settings.ToNewtonsoft(false));
    }

    public class JsonWriter
    {
        readonly TextWriter _output;
        readonly JsonWriterSettings _settings;

        public JsonWriter(TextWriter output, JsonWriterSettings settings)
        {
            _output = output;
            _settings = settings;
        }

        public void Write(object value) => _output.Write(NJ.JsonConvert.SerializeObject(value, _settings.ToNewtonsoft(_settings.PrettyPrint)));
    }
}
