/*
 * Reflection and dynamic-object helpers for reading and writing properties by name, a WPF
 * visual-tree search for the nearest ancestor of a type, and user32 window-handle declarations.
 * SetPropertyValueByName first tries the dynamic path through VmSetMemberBinder and then tries
 * reflection. DefaultDynamicObject keeps its members in a private dictionary: members must be
 * added with AddProperty before dynamic writes have any effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace GateWay.Data
{
    public static class CommonLibExtensions
    {
        /// <summary>
        /// These are direct user32 imports with no wrapping, so any error checking is up to the
        /// caller.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool BRePaint);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        public static void SetPropertyValueByName(this Object target, String propertyName, object value)
        {

            // A DynamicObject gets the value through TrySetMember, and execution then continues
            // into reflection too. For DefaultDynamicObject, only a name already added with
            // AddProperty is updated.
            if (target is DynamicObject)
            { 
                (target as DynamicObject).TrySetMember(new VmSetMemberBinder(propertyName, false), value);

            }

            // The name must match exactly, including case. If no public property matches, the call
            // does nothing and raises no error.
            PropertyInfo[] properties = target.GetType().GetProperties();
            PropertyInfo property;
            if ((property = properties.FirstOrDefault(x => x.Name == propertyName)) != null)
            {
               
                // Strings go through the property type's TypeConverter using the invariant
                // culture, so "1.5" becomes the double 1.5 whatever the machine's locale is.
                if (value is String)
                {
                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType);
                    if (converter.CanConvertFrom(typeof(String)))
                    {
                        property.SetValue(target, converter.ConvertFromInvariantString(value as string));
                    }
                    else
                    {
                        property.SetValue(target, value);
                    }
                }
                else
                {
                    property.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Returns null both when no public property has that name and when the property's value is
        /// itself null.
        /// </summary>
        public static Object GetPropertyValueByName(this Object target, String propertyName)
        {
            PropertyInfo[] properties = target.GetType().GetProperties();
            PropertyInfo property;
            if ((property = properties.FirstOrDefault(x => x.Name == propertyName)) != null)
            {
                return property.GetValue(target);
            }
            return null;
        }
        /// <summary>
        /// The search starts at the parent, so obj itself is never returned even if it is a T. The
        /// first ancestor of type T is returned, or null once the root is passed.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {

                if (parent is T)
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);

            }
            return null;
        }
    }

    /// <summary>
    /// 动态类
    /// </summary>
    public class DefaultDynamicObject : DynamicObject
    {

        /// <summary>
        /// Holds the member names and values. Names exist only after AddProperty and are gone after
        /// RemoveProperty or Init.
        /// </summary>
        private Dictionary<string, object> Properties = new Dictionary<string, object>();

        public DefaultDynamicObject()
        {
        }

        /// <summary>
        /// Adding a name that already exists throws. Use TrySetMember or the dictionary from
        /// GetProperties to change an existing value.
        /// </summary>
        public void AddProperty(string propertyName, object value = null)
        {
            if (!Properties.Keys.Contains(propertyName))
            {
                Properties.Add(propertyName, value);
            }
            else
            {
                throw new Exception("Name Exist!");
            }
        }

        /// <summary>
        /// Removing a name that is not present is silently ignored.
        /// </summary>
        public void RemoveProperty(string propertyName)
        {
            if (Properties.Keys.Contains(propertyName))
            {
                Properties.Remove(propertyName);
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return Properties?.Select(p => p.Key);
        }

        /// <summary>
        /// Assigning an unknown name neither adds it nor fails: true is returned either way, so
        /// obj.Foo = 1 on a missing Foo is lost without notice.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (Properties.Keys.Contains(binder.Name))
            {
                Properties[binder.Name] = value;
            }

            return true;
        }

        /// <summary>
        /// try get dynamic object property
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Returns false for an unknown name, which makes a dynamic read like obj.Foo throw a
            // runtime binder exception.
            return Properties.TryGetValue(binder.Name, out result);
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so any edits to it change this object directly.
        /// </summary>
        public Dictionary<string, object> GetProperties()
        {
            return Properties;
        }
        public override string ToString()
        {
            // Each value is formatted with "f3" and followed by a space. For example, values
            // 1.23456 and 2.0 produce "1.235 2.000 ".
            return Properties.Values.Aggregate("", (current, value) => current + $"{value:f3} ");
        }

        /// <summary>
        /// Clears every name, so later dynamic writes do nothing until the names are added again.
        /// </summary>
        public void Init()
        {
            Properties.Clear();
        }

        /// <summary>
        /// Returns null for a missing key, so a missing key looks the same as a stored null.
        /// </summary>
        public object GetValue(string key)
        {
            Properties.TryGetValue(key, out object value);
            return value;
        }



    }
}
