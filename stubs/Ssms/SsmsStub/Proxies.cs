// Stand-in for SSMS (not SSMS): host objects for the served EnvDTE and VS shell interfaces the
// add-in calls. Castle DynamicProxy makes each interface; only the members named here answer,
// any other member throws NotImplementedException.
using System;
using System.Collections.Generic;
using Castle.DynamicProxy;

namespace SsmsStub
{
    static class Proxies
    {
        static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>
        /// members maps a method name (properties as get_X) to its body over the call's arguments;
        /// a body sets out arguments in place.
        /// </summary>
        public static T Make<T>(Dictionary<string, Func<object[], object>> members) where T : class
        {
            return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), new Members(typeof(T), members));
        }

        class Members : IInterceptor
        {
            readonly Type _type;
            readonly Dictionary<string, Func<object[], object>> _members;

            public Members(Type type, Dictionary<string, Func<object[], object>> members)
            {
                _type = type;
                _members = members;
            }

            public void Intercept(IInvocation invocation)
            {
                Func<object[], object> member;
                if (!_members.TryGetValue(invocation.Method.Name, out member))
                {
                    throw new NotImplementedException(_type.Name + "." + invocation.Method.Name + " is not part of the SSMS stand-in");
                }
                invocation.ReturnValue = member(invocation.Arguments);
            }
        }
    }
}
