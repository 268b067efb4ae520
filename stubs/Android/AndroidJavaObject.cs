// Stand-in for Unity's AndroidJavaObject / AndroidJavaClass: calls reach the C# stand-ins of the game's Java plugin
// classes (stubs/Android/Phone.cs), found by their Java class name.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private const BindingFlags Methods = BindingFlags.Public | BindingFlags.NonPublic;
        private readonly Type _class;
        private readonly object _instance;

        internal AndroidJavaObject(Type javaClass, object instance)
        {
            _class = javaClass;
            _instance = instance;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, _instance, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Convert<T>(Invoke(methodName, _instance, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, null, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Convert<T>(Invoke(methodName, null, args));
        }

        /// <summary>
        /// Does nothing here, whereas Unity's Dispose releases the Java object reference.
        /// </summary>
        public void Dispose()
        {
        }

        private object Invoke(string methodName, object target, object[] args)
        {
            MethodInfo method = _class.GetMethod(methodName, Methods | (target == null ? BindingFlags.Static : BindingFlags.Instance));
            if (method == null)
            {
                // Unity throws AndroidJavaException for a missing method; here a plain Exception
                // carries the Java error text.
                throw new Exception("java.lang.NoSuchMethodError: " + methodName);
            }
            return method.Invoke(target, args);
        }

        private static T Convert<T>(object result)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && result != null)
            {
                return (T)(object)new AndroidJavaObject(result.GetType(), result);
            }
            return (T)result;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Find(className), null)
        {
        }

        private static Type Find(string className)
        {
            Type javaClass = typeof(AndroidJavaClass).Assembly.GetType(className);
            if (javaClass == null)
            {
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            }
            return javaClass;
        }
    }
}
