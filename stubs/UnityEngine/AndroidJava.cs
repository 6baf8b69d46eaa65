// Stand-in for the Unity engine's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaProxy,
// AndroidJavaRunnable). The "Java" side is the C# classes of stubs/NativeAndroid, each marked with the Java
// class name it stands for ([JavaClass]); calls reach their methods by name and argument count (static ones
// through AndroidJavaClass). An AndroidJavaObject argument arrives as the object it wraps, a proxy or a
// runnable as itself; a result that is not a plain value comes back wrapped in an AndroidJavaObject.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Marks a stand-in class of the Java side with the Java class name it answers to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;
        const BindingFlags Static = BindingFlags.Public | BindingFlags.Static;

        internal readonly object m_object;
        internal readonly Type m_class;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_class = FindClass(className);
            var values = args.Select(Unwrap).ToArray();
            var ctor = m_class.GetConstructors().FirstOrDefault(c => Fits(c.GetParameters(), values));
            if (ctor == null) { throw new MissingMethodException(className, "<init>"); }
            m_object = ctor.Invoke(values);
        }

        internal AndroidJavaObject(object javaObject)
        {
            m_object = javaObject;
            m_class = javaObject.GetType();
        }

        internal AndroidJavaObject(Type javaClass) { m_class = javaClass; }

        public void Call(string methodName, params object[] args) { Invoke(m_object, Instance, methodName, args); }

        public T Call<T>(string methodName, params object[] args) { return Result<T>(Invoke(m_object, Instance, methodName, args)); }

        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(Invoke(null, Static, methodName, args)); }

        public void CallStatic(string methodName, params object[] args) { Invoke(null, Static, methodName, args); }

        public T Get<T>(string fieldName) { return Result<T>(Member(m_object, Instance, fieldName)); }

        public T GetStatic<T>(string fieldName) { return Result<T>(Member(null, Static, fieldName)); }

        public void Dispose() { }

        public override string ToString() { return m_object != null ? m_object.ToString() : m_class.Name; }

        object Invoke(object target, BindingFlags flags, string methodName, object[] args)
        {
            var values = (args ?? new object[0]).Select(Unwrap).ToArray();
            var method = m_class.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), values));
            if (method == null) { throw new MissingMethodException(m_class.Name, methodName); }
            try
            {
                return method.Invoke(target, values.Select((v, i) => Convert(v, method.GetParameters()[i].ParameterType)).ToArray());
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        object Member(object target, BindingFlags flags, string name)
        {
            var field = m_class.GetField(name, flags);
            if (field != null) { return field.GetValue(target); }
            var property = m_class.GetProperty(name, flags);
            if (property != null) { return property.GetValue(target); }
            throw new MissingFieldException(m_class.Name, name);
        }

        internal static Type FindClass(string className)
        {
            var name = className.Replace('/', '.');
            var type = typeof(AndroidJavaObject).Assembly.GetTypes().FirstOrDefault(t =>
            {
                var a = (JavaClassAttribute)t.GetCustomAttribute(typeof(JavaClassAttribute));
                return a != null && a.Name == name;
            });
            if (type == null) { throw new TypeLoadException("java.lang.ClassNotFoundException: " + name); }
            return type;
        }

        static object Unwrap(object arg)
        {
            var o = arg as AndroidJavaObject;
            return o != null ? o.m_object : arg;
        }

        static bool Fits(ParameterInfo[] ps, object[] values)
        {
            if (ps.Length != values.Length) { return false; }
            for (int i = 0; i < ps.Length; ++i)
            {
                var t = ps[i].ParameterType;
                if (values[i] == null) { if (t.IsValueType) { return false; } continue; }
                if (!t.IsInstanceOfType(values[i]) && !(t.IsPrimitive && values[i].GetType().IsPrimitive)) { return false; }
            }
            return true;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) { return value; }
            return System.Convert.ChangeType(value, type);
        }

        static T Result<T>(object value)
        {
            if (value == null) { return default(T); }
            if (typeof(T) == typeof(AndroidJavaObject)) { return (T)(object)new AndroidJavaObject(value); }
            return (T)Convert(value, typeof(T));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className)) { }
    }

    /// <summary>A C# object that a Java interface calls back (Invoke finds the method by name).</summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        /// <summary>Called from the Java side; Java objects reach an AndroidJavaObject parameter wrapped.</summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            var method = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            var ps = method.GetParameters();
            var values = args.Select((a, i) => ps[i].ParameterType == typeof(AndroidJavaObject) && a != null && !(a is AndroidJavaObject) ? new AndroidJavaObject(a) : a).ToArray();
            var result = method.Invoke(this, values);
            return result == null ? null : result as AndroidJavaObject ?? new AndroidJavaObject(result);
        }
    }
}
