// Stand-in for LuaInterface's LuaTable: a Lua table of NLua, read and written as LuaInterface did (DictionaryEntry enumeration, numbers as double).
using System.Collections;

namespace LuaInterface
{
	public class LuaTable : IEnumerable
	{
		internal readonly NLua.LuaTable mTable;

		internal LuaTable(NLua.LuaTable table)
		{
			mTable = table;
		}

		public object this[object field]
		{
			get { return Lua.ToGame(mTable[Lua.ToLua(field)]); }
			set { mTable[Lua.ToLua(field)] = Lua.ToLua(value); }
		}

		public ICollection Keys
		{
			get
			{
				ArrayList keys = new ArrayList();
				foreach (object key in mTable.Keys) {
					keys.Add(Lua.ToGame(key));
				}
				return keys;
			}
		}

		/// Each entry is a DictionaryEntry.
		public IEnumerator GetEnumerator()
		{
			ArrayList entries = new ArrayList();
			IDictionaryEnumerator e = mTable.GetEnumerator();
			while (e.MoveNext()) {
				entries.Add(new DictionaryEntry(Lua.ToGame(e.Key), Lua.ToGame(e.Value)));
			}
			return entries.GetEnumerator();
		}

		public override string ToString()
		{
			return "table";
		}

		public override bool Equals(object obj)
		{
			LuaTable other = obj as LuaTable;
			return other != null && mTable.Equals(other.mTable);
		}

		public override int GetHashCode()
		{
			return mTable.GetHashCode();
		}
	}
}
