// Replaces the maker's BGC.Parameters serialization: public properties to and from LightJson, choices by name.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BGC.Parameters.Definitions;
using BGC.Parameters.UI;
using LightJson;
using UnityEngine;

namespace BGC.Parameters
{
    /// <summary>
    /// A group is written as {"Type": its serialization name, key: value, ...}: primitives, strings and
    /// enums (by name) under their DisplayInputField key or property name, choices and nested groups as
    /// objects, lists as arrays. OutputField properties are not written.
    /// </summary>
    public static class PropertySerializer
    {
        public const string TypeKey = "Type";

        private static readonly Lazy<Type[]> concreteTypes = new Lazy<Type[]>(() =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract).ToArray());

        private static readonly ConcurrentDictionary<(Type, string), Type> choiceTypeCache = new();

        /// <summary>
        /// The PropertyChoiceTitle serialization name, or the class name when it has none.
        /// </summary>
        private static string GetSerializationName(Type type)
        {
            string name = type.GetCustomAttribute<PropertyChoiceTitleAttribute>(false)?.SerializationName;
            return string.IsNullOrEmpty(name) ? type.Name : name;
        }

        public static string GetTitle(Type type)
        {
            return type.GetCustomAttribute<PropertyChoiceTitleAttribute>(false)?.Title ?? type.Name;
        }

        public static JsonObject Serialize(IPropertyGroup group)
        {
            JsonObject data = new JsonObject { { TypeKey, GetSerializationName(group.GetType()) } };
            foreach (PropertyDefinition definition in PropertyDefinition.GetDefinitions(group.GetType()))
            {
                data[definition.JsonKey] = ToJson(definition.Property.GetValue(group));
            }
            return data;
        }

        /// <summary>
        /// Sets each property whose key is present; absent keys keep their current (default) value.
        /// </summary>
        public static void Deserialize(IPropertyGroup group, JsonObject data)
        {
            foreach (PropertyDefinition definition in PropertyDefinition.GetDefinitions(group.GetType()))
            {
                if (data.TryGetValue(definition.JsonKey, out JsonValue value))
                {
                    definition.Property.SetValue(group, FromJson(value, definition, definition.Property.PropertyType, group));
                }
            }
        }

        public static T Construct<T>(JsonObject data, params Type[] choices) where T : class
        {
            return Construct(typeof(T), data, choices) as T;
        }

        /// <summary>
        /// Builds the type named by data["Type"] (looked up among choices, then among every loaded type
        /// assignable to baseType; baseType itself when the name is absent and baseType is concrete)
        /// through its JsonObject constructor, or its parameterless one and Deserialize. Null, with an
        /// error logged, for an unknown name.
        /// </summary>
        public static object Construct(Type baseType, JsonObject data, params Type[] choices)
        {
            string name = data[TypeKey].AsString;
            Type type = name == null ? null :
                choices.FirstOrDefault(t => GetSerializationName(t) == name) ??
                choiceTypeCache.GetOrAdd((baseType, name), key => concreteTypes.Value.FirstOrDefault(t =>
                    key.Item1.IsAssignableFrom(t) && GetSerializationName(t) == key.Item2));
            if (type == null && (name == null || GetSerializationName(baseType) == name) && !baseType.IsAbstract && !baseType.IsInterface)
            {
                type = baseType;
            }
            if (type == null)
            {
                Debug.LogError($"Unknown {baseType.Name} type: \"{name}\"");
                return null;
            }

            if (type.GetConstructor(new[] { typeof(JsonObject) }) != null)
            {
                return Activator.CreateInstance(type, data);
            }
            object instance = Activator.CreateInstance(type);
            if (instance is IPropertyGroup group)
            {
                Deserialize(group, data);
            }
            return instance;
        }

        /// <summary>
        /// Defaults: each DisplayInputField property takes the default of its key's display attribute,
        /// each null [AppendSelection] choice its first listed type, each null list an
        /// empty list.
        /// </summary>
        public static void InitializeProperties(IPropertyGroup group)
        {
            foreach (PropertyDefinition definition in PropertyDefinition.GetDefinitions(group.GetType()))
            {
                PropertyInfo property = definition.Property;
                if (definition.Display != null)
                {
                    property.SetValue(group, ConvertValue(definition.Display.DefaultValue, property.PropertyType));
                }
                else if (definition.Kind == PropertyKind.List && property.GetValue(group) == null)
                {
                    property.SetValue(group, Activator.CreateInstance(typeof(List<>).MakeGenericType(definition.ElementType)));
                }
                else if (definition.Kind == PropertyKind.Group && definition.Choices.Length > 0 && property.GetValue(group) == null)
                {
                    object value = Activator.CreateInstance(definition.Choices[0]);
                    (value as IPropertyGroup)?.SetParent(group);
                    property.SetValue(group, value);
                }
            }
        }

        /// <summary>
        /// Converts a default, script or JSON scalar to the property type (enums from names or numbers).
        /// </summary>
        public static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(value));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// JSON for a property value or script variable; other objects as their text.
        /// </summary>
        internal static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case null: return JsonValue.Null;
                case string text: return text;
                case bool flag: return flag;
                case Enum enumValue: return enumValue.ToString();
                case IPropertyGroup group: return Serialize(group);
                case IEnumerable items: return new JsonArray(items.Cast<object>().Select(ToJson));
                case IConvertible number: return number.ToDouble(CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static object FromJson(JsonValue value, PropertyDefinition definition, Type type, IPropertyGroup parent)
        {
            if (value.IsNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == definition.Property.PropertyType && definition.Kind == PropertyKind.List)
            {
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(definition.ElementType));
                foreach (JsonValue item in value.AsJsonArray)
                {
                    object element = FromJson(item, definition, definition.ElementType, parent);
                    if (element != null)
                    {
                        list.Add(element);
                    }
                }
                return list;
            }
            if (value.IsJsonObject)
            {
                object group = Construct(type, value.AsJsonObject, definition.Choices);
                (group as IPropertyGroup)?.SetParent(parent);
                return group;
            }
            if (type == typeof(string))
            {
                return value.AsString;
            }
            if (type == typeof(bool))
            {
                return value.AsBoolean;
            }
            return ConvertValue(value.IsString ? value.AsString : (object)value.AsNumber, type);
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

namespace BGC.Parameters.Definitions
{
    public enum PropertyKind
    {
        Primitive,
        Group,
        List
    }

    /// <summary>
    /// What the serializer knows of one public read-write property of a group type (cached per type).
    /// </summary>
    public class PropertyDefinition
    {
        private static readonly ConcurrentDictionary<Type, IReadOnlyList<PropertyDefinition>> cache = new();

        public PropertyInfo Property { get; private set; }
        public PropertyKind Kind { get; private set; }
        public string JsonKey { get; private set; }
        /// <summary>The DisplayInputField key, or null.</summary>
        public string InputKey { get; private set; }
        /// <summary>The input key this DisplayInputFieldKey property names a variable for, or null.</summary>
        public string InputKeyFor { get; private set; }
        /// <summary>The output key this DisplayOutputFieldKey property names a variable for, or null.</summary>
        public string OutputKeyFor { get; private set; }
        /// <summary>The display attribute giving the default of InputKey on the group type, or null.</summary>
        public FieldDisplayAttribute Display { get; private set; }
        public Type[] Choices { get; private set; }
        public Type ElementType { get; private set; }

        public static T GetAttribute<T>(MemberInfo member) where T : Attribute => member.GetCustomAttribute<T>(true);

        public static IReadOnlyList<PropertyDefinition> GetDefinitions(Type groupType)
        {
            return cache.GetOrAdd(groupType, Build);
        }

        private static IReadOnlyList<PropertyDefinition> Build(Type groupType)
        {
            List<PropertyDefinition> definitions = new List<PropertyDefinition>();
            foreach (PropertyInfo property in groupType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0 ||
                    GetAttribute<OutputFieldAttribute>(property) != null || definitions.Any(x => x.Property.Name == property.Name))
                {
                    continue;
                }

                Type type = property.PropertyType;
                Type[] choices = GetAttribute<AppendSelectionAttribute>(property)?.Types ?? Type.EmptyTypes;
                Type elementType = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ?
                    type.GetGenericArguments()[0] : null;
                PropertyKind kind;
                if (IsPrimitive(type))
                {
                    kind = PropertyKind.Primitive;
                }
                else if (elementType != null && (IsPrimitive(elementType) || IsGroup(elementType, choices)))
                {
                    kind = PropertyKind.List;
                }
                else if (IsGroup(type, choices))
                {
                    kind = PropertyKind.Group;
                }
                else
                {
                    continue;
                }

                string inputKey = GetAttribute<DisplayInputFieldAttribute>(property)?.Key;
                definitions.Add(new PropertyDefinition
                {
                    Property = property,
                    Kind = kind,
                    JsonKey = inputKey ?? property.Name,
                    InputKey = inputKey,
                    InputKeyFor = GetAttribute<DisplayInputFieldKeyAttribute>(property)?.Key,
                    OutputKeyFor = GetAttribute<DisplayOutputFieldKeyAttribute>(property)?.Key,
                    Display = inputKey == null ? null : FindDisplay(groupType, inputKey),
                    Choices = choices,
                    ElementType = elementType
                });
            }
            return definitions;
        }

        private static bool IsPrimitive(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);

        private static bool IsGroup(Type type, Type[] choices) => choices.Length > 0 || typeof(IPropertyGroup).IsAssignableFrom(type);

        private static FieldDisplayAttribute FindDisplay(Type groupType, string key)
        {
            for (Type type = groupType; type != null; type = type.BaseType)
            {
                FieldDisplayAttribute display = type.GetCustomAttributes<FieldDisplayAttribute>(false)
                    .FirstOrDefault(x => x.FieldName == key);
                if (display != null)
                {
                    return display;
                }
            }
            return null;
        }
    }
}
