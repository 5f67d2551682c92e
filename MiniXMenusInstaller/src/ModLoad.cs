using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MiniXMenusInstaller
{
	/// <summary>
	/// Does for a custom menu DLL what regasm does: writes the CLSID entry of each [Guid] menu class
	/// and calls its [ComRegisterFunction], or calls its [ComUnregisterFunction] and removes the
	/// entry. Each call returns null on success, otherwise the message.
	/// </summary>
	public static class ModLoad
	{
		public static Assembly Assembly(string path)
		{
			return System.Reflection.Assembly.LoadFrom(path);
		}

		public static string RegisterShellMenuAssembly(Assembly xmenusAssembly, string dllPath)
		{
			Assembly assembly = Assembly(dllPath);
			foreach (Type type in MenuTypes(xmenusAssembly, assembly))
			{
				using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ClsidKey(type)))
				{
					key.SetValue("", type.FullName);
					using (RegistryKey server = key.CreateSubKey("InprocServer32"))
					{
						server.SetValue("", "mscoree.dll");
						server.SetValue("ThreadingModel", "Both");
						server.SetValue("Class", type.FullName);
						server.SetValue("Assembly", assembly.FullName);
						server.SetValue("CodeBase", new Uri(Path.GetFullPath(dllPath)).AbsoluteUri);
					}
				}
				CallMarked(type, typeof(ComRegisterFunctionAttribute));
			}
			return null;
		}

		public static string UnregisterShellMenuAssembly(Assembly xmenusAssembly, string dllPath)
		{
			foreach (Type type in MenuTypes(xmenusAssembly, Assembly(dllPath)))
			{
				CallMarked(type, typeof(ComUnregisterFunctionAttribute));
				Registry.ClassesRoot.DeleteSubKeyTree(ClsidKey(type), false);
			}
			return null;
		}

		/// <summary>
		/// Restarts Explorer through the MTExplorer class of the library named, found in folder.
		/// </summary>
		public static void RestartExplorer(string name, string folder)
		{
			string path = Path.Combine(folder, new AssemblyName(name).Name + ".dll");
			Type explorer = Assembly(path).GetType("MiniTools.UI.Explorer.MtExplorer", true);
			explorer.GetMethod("Restart").Invoke(null, null);
		}

		private static Type[] MenuTypes(Assembly xmenusAssembly, Assembly assembly)
		{
			Type menuType = xmenusAssembly.GetType("MiniTools.UI.Explorer.MtExplorerContextMenu", true);
			return Array.FindAll(assembly.GetExportedTypes(), type =>
				!type.IsAbstract && menuType.IsAssignableFrom(type)
				&& type.IsDefined(typeof(GuidAttribute), false));
		}

		private static string ClsidKey(Type type)
		{
			return @"CLSID\{" + type.GUID.ToString().ToUpperInvariant() + "}";
		}

		private static void CallMarked(Type type, Type attribute)
		{
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (method.IsDefined(attribute, false))
					method.Invoke(null, new object[] { type });
		}
	}
}
