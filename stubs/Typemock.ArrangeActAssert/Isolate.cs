// Stand-in for the mocking engine's Arrange-Act-Assert API (Typemock.ArrangeActAssert.dll), which
// is not to be had here. Interception is handed to Castle.Core's DynamicProxy: a fake returns fakes
// for what it is asked, WhenCalled records the last call made on a fake inside its lambda, and
// WillReturnCollectionValuesOf makes that call return a collection that enumerates the given values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;

namespace TypeMock.ArrangeActAssert
{
    public static class Isolate
    {
        internal static readonly ProxyGenerator Generator = new ProxyGenerator();

        public static FakeFactory Fake { get; } = new FakeFactory();

        public static ActionRepeater<T> WhenCalled<T>(Func<T> func)
        {
            FakeInterceptor.LastCall = null;
            func();
            if (FakeInterceptor.LastCall == null)
                throw new InvalidOperationException("WhenCalled needs a call on a fake inside its lambda.");
            return new ActionRepeater<T>(FakeInterceptor.LastCall);
        }

        internal static object CreateFake(Type type)
        {
            FakeInterceptor interceptor = new FakeInterceptor();
            // For classes, DynamicProxy intercepts only virtual members, so non-virtual and sealed
            // members run their real code, where the mocking engine fakes them too.
            return type.IsInterface
                ? Generator.CreateInterfaceProxyWithoutTarget(type, interceptor)
                : Generator.CreateClassProxy(type, interceptor);
        }
    }

    public class FakeFactory
    {
        public T Instance<T>() { return (T)Isolate.CreateFake(typeof(T)); }
    }

    public class ActionRepeater<T>
    {
        readonly FakeInterceptor.Call call;

        internal ActionRepeater(FakeInterceptor.Call call) { this.call = call; }

        public void WillReturnCollectionValuesOf(IEnumerable values)
        {
            Type type = call.Method.ReturnType;
            object collection = type.IsInstanceOfType(values)
                ? values
                : Isolate.Generator.CreateClassProxy(type, new EnumeratingInterceptor(values));
            call.Owner.Returns[call.Key] = collection;
        }
    }

    class FakeInterceptor : IInterceptor
    {
        internal class Call
        {
            internal FakeInterceptor Owner;
            internal System.Reflection.MethodInfo Method;
            internal string Key;
        }

        [ThreadStatic] internal static Call LastCall;
        internal readonly Dictionary<string, object> Returns = new Dictionary<string, object>();

        public void Intercept(IInvocation invocation)
        {
            // The key includes the argument values, so a return set through WhenCalled holds only
            // for those same arguments, where the engine's WhenCalled matches any arguments by
            // default.
            string key = invocation.Method + "(" + string.Join(",", invocation.Arguments.Select(a => a == null ? "null" : a.ToString())) + ")";
            LastCall = new Call { Owner = this, Method = invocation.Method, Key = key };
            Type type = invocation.Method.ReturnType;
            object value;
            if (!Returns.TryGetValue(key, out value))
            {
                if (type == typeof(void)) return;
                if (type.IsValueType) value = Activator.CreateInstance(type);
                else if (type == typeof(string) || type.IsSealed || type.IsArray) value = null;
                else value = Isolate.CreateFake(type);
                Returns[key] = value;
            }
            invocation.ReturnValue = value;
        }
    }

    class EnumeratingInterceptor : IInterceptor
    {
        readonly IEnumerable values;

        internal EnumeratingInterceptor(IEnumerable values) { this.values = values; }

        public void Intercept(IInvocation invocation)
        {
            if (invocation.Method.Name == "GetEnumerator") invocation.ReturnValue = values.GetEnumerator();
            else if (invocation.Method.ReturnType.IsValueType) invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }
}
