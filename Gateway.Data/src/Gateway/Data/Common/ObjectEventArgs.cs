/*
 * Event arguments that carry a single untyped object payload in Param.
 */
using System;

namespace GateWay.Data.Common
{
    public class ObjectEventArgs : EventArgs
    {
        public object Param { get; set; }
    }
}
