// Stand-in for the native Info.plist plug-in: the app's version, taken from the version of the game's assembly.
using System.Reflection;
using System.Runtime.CompilerServices;

public static class InfoPlistPlugin
{
	public static string CFBundleVersion
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get { return Assembly.GetCallingAssembly().GetName().Version.ToString(3); }
	}
}
