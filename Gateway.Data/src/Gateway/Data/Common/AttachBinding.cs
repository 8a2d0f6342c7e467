/*
 * Binds a control property named in one attached string: setting BindingString to "Text:UserName"
 * on an element binds its TextProperty TwoWay to the path UserName. The TextProperty field is
 * found on the element's runtime type or a base type by DependencyPropertyExtensions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;

namespace GateWay.Data.Common
{
    public class AttachBinding : DependencyObject
    {
        public static readonly DependencyProperty BindingStringProperty =
            DependencyProperty.RegisterAttached("BindingString", typeof(string), typeof(AttachBinding), new PropertyMetadata(OnBindingStringChanged));

        private static void OnBindingStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null value, as when the attached value is cleared, returns early and leaves any
            // binding already set in place.
            if (e.NewValue == null)
                return;

            string[] parts = e.NewValue.ToString().Split(new char[] { ':' });
            // Exactly one colon is required; "Text" and "Text:Item:Name" split into one and three
            // parts and are ignored.
            if (parts.Length == 2)
            {
                DependencyProperty property = GetFieldByName(d, parts[0] + "Property") as DependencyProperty;
                // An unknown property name binds nothing and raises no error.
                if (property != null)
                {
                    (d as FrameworkElement).SetBinding(property, new Binding(parts[1]) { Mode = BindingMode.TwoWay });
                }
            }
        }
        public static object GetFieldByName(object obj, string name)
        {
            return obj.GetDependencyProperty(name);
        }
        public static object GetFieldByName(Type type, string name)
        {
            // Searches this type, then each base type, for a field of any visibility with exactly
            // this name, and returns its value as a DependencyProperty, or null once the root type
            // is passed.
            while (true)
            {
                FieldInfo fieldInfo = type.GetFields(BindingFlags.Static |
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SingleOrDefault(f => f.Name.Equals(name));
                DependencyProperty retValObj = fieldInfo != null ?
                (DependencyProperty)fieldInfo.GetValue(null) : null;
                if (retValObj != null)
                    return retValObj;
                if (type.BaseType == null)
                    return null;
                type = type.BaseType;
            }
        }

        public static double GetBindingString(DependencyObject obj)
        {
            return 0.0;
        }
        public static void SetBindingString(DependencyObject obj, double value)
        {
        }
    }

}
