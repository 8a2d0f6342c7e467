/*
 * Binders that only carry a member name, so TryGetMember or TrySetMember can be called directly,
 * as SetPropertyValueByName does. Their fallbacks throw NotImplementedException, so they suit only
 * objects that handle the member themselves.
 */
using System;
using System.Dynamic;

namespace GateWay.Data
{
    public class VMGetMemberBinder : GetMemberBinder
    {
        public VMGetMemberBinder(string name, bool ignoreCase) : base(name, ignoreCase)
        {
        }

        public override DynamicMetaObject FallbackGetMember(DynamicMetaObject target, DynamicMetaObject errorSuggestion)
        {
            throw new NotImplementedException();
        }
    }

    public   class VmSetMemberBinder : SetMemberBinder
    {
        public VmSetMemberBinder(string name, bool ignoreCase) : base(name, ignoreCase)
        {
        }

        public override DynamicMetaObject FallbackSetMember(DynamicMetaObject target, DynamicMetaObject value, DynamicMetaObject errorSuggestion)
        {
            throw new NotImplementedException();
        }
    }
}
