/*
 * A marker attribute, allowed only on properties, that carries no data.
 */
using System;

namespace GateWay.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ParsePropertyVisibleAttribute:Attribute
    {
        public ParsePropertyVisibleAttribute()
        {
        }
    }
}
