/*
 * Pairs a binding source object with a property name, plus an optional Tag that starts null and is
 * left to the caller.
 */
using System;

namespace GateWay.Data
{
    public class BindingInfo
    {
        public Object BindingSource { get; set; }
        public String PropertyName { get; set; }

        public object Tag=null;
        public BindingInfo(object bindingSource, String propertyName)
        {
            BindingSource = bindingSource;
            PropertyName = propertyName;
        }
    }
}
