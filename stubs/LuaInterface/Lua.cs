// Stand-in for LuaInterface's Lua state: the game's Lua API handed on to NLua (real Lua 5.4), with values crossing over as LuaInterface gave them.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace LuaInterface
{
	public class Lua
	{
		readonly NLua.Lua mLua = new NLua.Lua();

		public Lua()
		{
			// Strings cross over byte for byte, as LuaInterface gave them: the game itself decodes Lua's UTF-8 (LuaToCSharpStringConverter).
			mLua.State.Encoding = System.Text.Encoding.Latin1;
		}

		public object this[string fullPath]
		{
			get { return ToGame(GetPath(fullPath)); }
			set
			{
				int dot = fullPath.LastIndexOf('.');
				if (dot < 0) {
					mLua[fullPath] = ToLua(value);
					return;
				}
				NLua.LuaTable parent = GetPath(fullPath.Substring(0, dot)) as NLua.LuaTable;
				if (parent == null) {
					throw new NLua.Exceptions.LuaException("attempt to index a nil value (" + fullPath + ")");
				}
				parent[fullPath.Substring(dot + 1)] = ToLua(value);
			}
		}

		public object[] DoString(string chunk)
		{
			return ToGame(mLua.DoString(chunk));
		}

		public object[] DoFile(string fileName)
		{
			return ToGame(mLua.DoFile(fileName));
		}

		public LuaFunction GetFunction(string fullPath)
		{
			return this[fullPath] as LuaFunction;
		}

		public LuaTable GetTable(string fullPath)
		{
			return this[fullPath] as LuaTable;
		}

		public string GetString(string fullPath)
		{
			object value = this[fullPath];
			return value == null ? null : value.ToString();
		}

		public double GetNumber(string fullPath)
		{
			return (double)this[fullPath];
		}

		/// Nested tables come back as ListDictionary too.
		public ListDictionary GetTableDict(LuaTable table)
		{
			ListDictionary dict = new ListDictionary();
			foreach (DictionaryEntry entry in table) {
				LuaTable inner = entry.Value as LuaTable;
				dict[entry.Key] = inner != null ? GetTableDict(inner) : entry.Value;
			}
			return dict;
		}

		/// The method is called through an adapter, so that it receives the game's LuaTable/LuaFunction
		/// types, Lua numbers converted to its parameter types, and its default values for missing arguments.
		public void RegisterFunction(string path, object target, MethodBase function)
		{
			MethodAdapter adapter = new MethodAdapter(target, function);
			mLua.RegisterFunction(path, adapter, typeof(MethodAdapter).GetMethod("Invoke"));
		}

		/// NLua's own path lookup fails hard when the first name is nil, so the walk is done here.
		object GetPath(string fullPath)
		{
			string[] names = fullPath.Split('.');
			object value = mLua[names[0]];
			for (int i = 1; i < names.Length; i++) {
				NLua.LuaTable table = value as NLua.LuaTable;
				if (table == null) {
					return null;
				}
				value = table[(object)names[i]];
			}
			return value;
		}

		/// Lua values as LuaInterface handed them to C#: the game's wrapper types, and every number a double.
		internal static object ToGame(object value)
		{
			if (value is NLua.LuaTable) {
				return new LuaTable((NLua.LuaTable)value);
			}
			if (value is NLua.LuaFunction) {
				return new LuaFunction((NLua.LuaFunction)value);
			}
			if (value is long) {
				return (double)(long)value;
			}
			return value;
		}

		internal static object[] ToGame(object[] values)
		{
			if (values == null || values.Length == 0) {
				return null;
			}
			object[] result = new object[values.Length];
			for (int i = 0; i < values.Length; i++) {
				result[i] = ToGame(values[i]);
			}
			return result;
		}

		/// Whole doubles go in as Lua integers, so that Lua prints them as Lua 5.1 did ("3", not "3.0").
		internal static object ToLua(object value)
		{
			if (value is LuaTable) {
				return ((LuaTable)value).mTable;
			}
			if (value is LuaFunction) {
				return ((LuaFunction)value).mFunction;
			}
			if (value is double) {
				double d = (double)value;
				if (Math.Floor(d) == d && Math.Abs(d) < 9.0e15) {
					return (long)d;
				}
			}
			return value;
		}

		internal static object[] ToLua(object[] values)
		{
			object[] result = new object[values.Length];
			for (int i = 0; i < values.Length; i++) {
				result[i] = ToLua(values[i]);
			}
			return result;
		}

		class MethodAdapter
		{
			readonly object mTarget;
			readonly MethodBase mMethod;
			readonly ParameterInfo[] mParameters;

			public MethodAdapter(object target, MethodBase method)
			{
				mTarget = target;
				mMethod = method;
				mParameters = method.GetParameters();
			}

			public object Invoke(params object[] args)
			{
				object[] values = new object[mParameters.Length];
				for (int i = 0; i < mParameters.Length; i++) {
					ParameterInfo parameter = mParameters[i];
					object arg = i < args.Length ? ToGame(args[i]) : null;
					if (arg == null && i >= args.Length && parameter.HasDefaultValue) {
						values[i] = parameter.DefaultValue;
					} else {
						values[i] = Convert(arg, parameter.ParameterType);
					}
				}
				try {
					return ToLua(mMethod.Invoke(mTarget, values));
				} catch (TargetInvocationException e) {
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
			}

			static object Convert(object value, Type type)
			{
				if (value == null) {
					return type.IsValueType ? Activator.CreateInstance(type) : null;
				}
				if (type.IsInstanceOfType(value)) {
					return value;
				}
				if (type == typeof(string)) {
					return System.Convert.ToString(value, CultureInfo.InvariantCulture);
				}
				if (type.IsEnum) {
					return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
		}
	}
}
