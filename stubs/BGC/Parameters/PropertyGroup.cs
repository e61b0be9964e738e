// Replaces the maker's BGC.Parameters library (property groups, reflective JSON serialization, choice types,
// defaults from display attributes, script keys, controlled parameters, algorithms): called members only.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BGC.Parameters.Definitions;
using BGC.Scripting;
using LightJson;

namespace BGC.Parameters
{
    /// <summary>
    /// A node of a parameter tree: stages, stimuli, transforms, choices.
    /// </summary>
    public interface IPropertyGroup
    {
        IPropertyGroup GetParent();
        void SetParent(IPropertyGroup parent);
    }

    /// <summary>
    /// Base of property groups: construction gives every input field its display default and every
    /// choice its first option; Serialize/Deserialize go through PropertySerializer.
    /// </summary>
    public abstract class CommonPropertyGroup : IPropertyGroup
    {
        private IPropertyGroup parent;

        protected CommonPropertyGroup()
        {
            PropertySerializer.InitializeProperties(this);
        }

        public IPropertyGroup GetParent() => parent;

        public void SetParent(IPropertyGroup parent)
        {
            this.parent = parent;
        }

        public JsonObject Serialize() => PropertySerializer.Serialize(this);

        public void Deserialize(JsonObject data) => PropertySerializer.Deserialize(this, data);
    }

    public static class PropertyGroupExtensions
    {
        /// <summary>
        /// Serialize for a group typed as an interface.
        /// </summary>
        public static JsonObject Serialize(this IPropertyGroup group) => PropertySerializer.Serialize(group);

        /// <summary>
        /// "Root/Child/..." made of each group's choice title, root first.
        /// </summary>
        public static string GetGroupPath(this IPropertyGroup group)
        {
            List<string> names = new List<string>();
            for (IPropertyGroup current = group; current != null; current = current.GetParent())
            {
                names.Insert(0, PropertySerializer.GetTitle(current.GetType()));
            }
            return string.Join("/", names);
        }

        /// <summary>
        /// The group itself and every group nested under it (choices and lists), depth first,
        /// that are T.
        /// </summary>
        public static IEnumerable<T> GetNestedGroups<T>(this IPropertyGroup root)
        {
            if (root is T self)
            {
                yield return self;
            }
            foreach (PropertyDefinition definition in PropertyDefinition.GetDefinitions(root.GetType()))
            {
                if (definition.Kind == PropertyKind.Primitive)
                {
                    continue;
                }
                object value = definition.Property.GetValue(root);
                IEnumerable children = definition.Kind == PropertyKind.List ? value as IEnumerable : new[] { value };
                if (children == null)
                {
                    continue;
                }
                foreach (IPropertyGroup child in children.OfType<IPropertyGroup>())
                {
                    foreach (T nested in child.GetNestedGroups<T>())
                    {
                        yield return nested;
                    }
                }
            }
        }

        /// <summary>
        /// For every group in the tree: each DisplayInputFieldKey property that names an existing
        /// script variable sets its input field from that variable.
        /// </summary>
        public static void ApplyScriptInputs(this IPropertyGroup root, GlobalRuntimeContext scriptContext)
        {
            foreach (IPropertyGroup group in root.GetNestedGroups<IPropertyGroup>())
            {
                IReadOnlyList<PropertyDefinition> definitions = PropertyDefinition.GetDefinitions(group.GetType());
                foreach (PropertyDefinition keyProperty in definitions.Where(x => x.InputKeyFor != null))
                {
                    string variable = keyProperty.Property.GetValue(group) as string;
                    PropertyDefinition target = definitions.FirstOrDefault(x => x.InputKey == keyProperty.InputKeyFor);
                    if (target != null && !string.IsNullOrEmpty(variable) && scriptContext.VariableExists(variable))
                    {
                        target.Property.SetValue(group, PropertySerializer.ConvertValue(
                            scriptContext.GetExistingValue<object>(variable), target.Property.PropertyType));
                    }
                }
            }
        }

        /// <summary>
        /// For every group in the tree: each OutputField whose DisplayOutputFieldKey property names a
        /// variable is written to the script context under that name.
        /// </summary>
        public static void PopulateScriptOutputs(this IPropertyGroup root, GlobalRuntimeContext scriptContext)
        {
            foreach (IPropertyGroup group in root.GetNestedGroups<IPropertyGroup>())
            {
                IReadOnlyList<PropertyDefinition> definitions = PropertyDefinition.GetDefinitions(group.GetType());
                foreach (PropertyDefinition keyProperty in definitions.Where(x => x.OutputKeyFor != null))
                {
                    string variable = keyProperty.Property.GetValue(group) as string;
                    var output = group.GetType().GetProperties().FirstOrDefault(x =>
                        PropertyDefinition.GetAttribute<OutputFieldAttribute>(x)?.Key == keyProperty.OutputKeyFor);
                    if (output != null && !string.IsNullOrEmpty(variable))
                    {
                        scriptContext.DeclareVariable(variable, output.PropertyType, output.GetValue(group));
                    }
                }
            }
        }
    }
}

namespace BGC.Parameters.Exceptions
{
    public class ParameterizedCompositionException : System.Exception
    {
        public ParameterizedCompositionException(string message, string groupPath)
            : base($"{message} ({groupPath})")
        {
        }
    }
}
