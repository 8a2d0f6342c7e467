/*
 * An XML-node collection that holds its binding entries in one public list, created empty.
 */
using GateWay.Base.Xml;
using System.Collections.Generic;

namespace GateWay.Data
{
    public class BindingCollection : BaseNode
    {
        public List<BindingData> bindingDatas = new List<BindingData>();

    }
}
