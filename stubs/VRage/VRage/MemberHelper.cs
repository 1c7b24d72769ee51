// Stand-in for the engine's VRage: MemberHelper, the field or property an expression names.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace VRage
{
    public static class MemberHelper
    {
        public static MemberInfo GetMember<T>(Expression<Func<T>> selector) => ((MemberExpression)selector.Body).Member;
    }
}
