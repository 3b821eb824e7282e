// Stand-in for Java's java.lang Object, Class and reflect.Method as Xamarin binds them: only the
// members this library calls. GetMethod finds a method by name, hidden (non-public) ones included,
// as Android's hidden API is reached through reflection.
using System;
using System.Reflection;

namespace Java.Lang
{
	public class Object
	{
		public Class Class => new Class(GetType());
	}

	public class Class : Object
	{
		private readonly Type _type;

		public Class(Type type)
		{
			_type = type;
		}

		public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
		{
			var method = _type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return new Reflect.Method(method ?? throw new MissingMethodException(_type.Name, name));
		}
	}
}

namespace Java.Lang.Reflect
{
	public class Method : Java.Lang.Object
	{
		private readonly MethodInfo _method;

		public Method(MethodInfo method)
		{
			_method = method;
		}

		public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
		{
			return _method.Invoke(obj, args) as Java.Lang.Object;
		}
	}
}
