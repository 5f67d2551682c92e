using System;
using System.IO;
using System.Reflection;
namespace MiniXMenusInstaller
{
	/// <summary>
	/// Derives from MarshalByRefObject so the caller gets a proxy and these calls run inside the
	/// "Registrar" domain. That domain is unloaded after each call, which releases the libraries
	/// loaded here.
	/// </summary>
	public class AssemblyRegistrar : MarshalByRefObject
	{
		public string Register(string dllPath, string explorerDllPath)
		{
			string result = null;
			try
			{
				Assembly assembly = ModLoad.Assembly(dllPath);
				string filename = explorerDllPath;
				result = ModLoad.RegisterShellMenuAssembly(assembly, filename);
				String name = assembly.GetName().ToString();
				string folder = Path.GetDirectoryName(dllPath);
				ModLoad.RestartExplorer(name, folder);
			}
			catch (System.Exception ex)
			{
				// Any exception is returned as its message rather than thrown across the domain
				// boundary.
				result = ex.Message;
			}
			return result;
		}
		public string Unregister(string dllPath, string explorerDllPath)
		{
			string result = null;
			try
			{
				Assembly assembly = ModLoad.Assembly(dllPath);
				string filename = explorerDllPath;
				result = ModLoad.UnregisterShellMenuAssembly(assembly, filename);
			}
			catch (System.Exception ex)
			{
				result = ex.Message;
			}
			return result;
		}
	}
}
