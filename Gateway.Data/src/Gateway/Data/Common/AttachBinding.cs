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
            DependencyProperty.RegisterAttached("BindingString", typeof(string), typeof(AttachBinding), new PropertyMetadata(DoChangeColorBinding));

        /// <summary>
        /// Takes "Target:Path". For example, "Text:Name" binds the element's TextProperty two-way
        /// to Name. A value without exactly one colon is ignored, and so is a target with no
        /// matching DependencyProperty field.
        /// </summary>
        private static void DoChangeColorBinding(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            string[] strSplit = e.NewValue.ToString().Split(new char[] { ':' });
            if (strSplit.Length == 2)
            {
                // d is a DependencyObject, not a Type, so the object overload runs and only public
                // static fields are searched.
                DependencyProperty property = GetFieldByName(d, strSplit[0] + "Property") as DependencyProperty;
                // d must be a FrameworkElement; otherwise the as-cast gives null and SetBinding
                // throws.
                if (property != null)
                {
                    (d as FrameworkElement).SetBinding(property, new Binding(strSplit[1]) { Mode = BindingMode.TwoWay });
                }
            }
        }
        public static object GetFieldByName(object obj, string Name)
        {
            return obj.GetDependencyProperty(Name);
        }
        /// <summary>
        /// Searches every field, public or not, of each type up the base chain. A matching field
        /// must be static and hold a DependencyProperty, otherwise an exception is thrown.
        /// </summary>
        public static object GetFieldByName(Type type, string Name)
        {
            while (true)
            {
                FieldInfo fieldInfo = type.GetFields(BindingFlags.Static |
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SingleOrDefault(P => P.Name.Equals(Name));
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
