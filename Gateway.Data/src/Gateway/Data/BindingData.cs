/*
 * An XML node that describes one binding: a numeric type (default 0), a property name, a binding
 * path and a list of names.
 */
using GateWay.Base.Xml;
using System.Collections.Generic;

namespace GateWay.Data
{
    public class BindingData : BaseNode
    {
        public const string CustomShapePropertyName = "ConstShape";
        public int type=0;
        public string propertyName;
        public string bindingPath;
        public List<string> valveNames;

    }
}
