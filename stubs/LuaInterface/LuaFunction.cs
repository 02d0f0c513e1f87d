// Stand-in for LuaInterface's LuaFunction: a Lua function of NLua, called as LuaInterface did (null when it returns nothing).
namespace LuaInterface
{
	public class LuaFunction
	{
		internal readonly NLua.LuaFunction mFunction;

		internal LuaFunction(NLua.LuaFunction function)
		{
			mFunction = function;
		}

		public object[] Call(params object[] args)
		{
			return Lua.ToGame(mFunction.Call(Lua.ToLua(args)));
		}

		public override string ToString()
		{
			return "function";
		}

		public override bool Equals(object obj)
		{
			LuaFunction other = obj as LuaFunction;
			return other != null && mFunction.Equals(other.mFunction);
		}

		public override int GetHashCode()
		{
			return mFunction.GetHashCode();
		}
	}
}
