/*
 * Resolves a DependencyProperty from its field name on an object's runtime type; AttachBinding
 * uses it to turn "Text" plus "Property" into TextProperty.
 */
using System;
using System.Reflection;
using System.Windows;

namespace GateWay.Data.Common
{
    public static class DependencyPropertyExtensions
    {
        public static DependencyProperty GetDependencyProperty<T>(this T source, string dpName) where T : class
        {
            return GetDependencyProperty(source.GetType(), dpName);
        }

        private static DependencyProperty GetDependencyProperty(Type type, string name)
        {
            // Without FlattenHierarchy this sees only static fields declared on this exact type,
            // so base types are searched by the recursion below.
            FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public);
            DependencyProperty property=field != null ? (DependencyProperty)field.GetValue(null) : null;
            if(property!=null)
                return property;
            if (type.BaseType == null)
                return null;
            return GetDependencyProperty(type.BaseType, name);
        }

    }
}
