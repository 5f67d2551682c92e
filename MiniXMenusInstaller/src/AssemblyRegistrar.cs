/*
 * Registers or unregisters a shell menu DLL against an assembly loaded from the given path. Any
 * exception becomes the returned message string, so callers never see it thrown. Only registration
 * goes on to call RestartExplorer.
 */
using System;
using System.IO;
using System.Reflection;
namespace MiniXMenusInstaller
{
	/// <summary>
	/// MarshalByRefObject lets code in another application domain call this object through a proxy.
	/// </summary>
	public class AssemblyRegistrar : MarshalByRefObject
	{
		public string Register(string xmenusPath, string dllPath)
		{
			string result = null;
			try
			{
				Assembly xmenusAssembly = ModLoad.Assembly(xmenusPath);
				result = ModLoad.RegisterShellMenuAssembly(xmenusAssembly, dllPath);
				String name = xmenusAssembly.GetName().ToString();
				string folder = Path.GetDirectoryName(xmenusPath);
				ModLoad.RestartExplorer(name, folder);
			}
			catch (System.Exception ex)
			{
				result = ex.Message;
			}
			return result;
		}
		public string Unregister(string xmenusPath, string dllPath)
		{
			string result = null;
			try
			{
				Assembly xmenusAssembly = ModLoad.Assembly(xmenusPath);
				result = ModLoad.UnregisterShellMenuAssembly(xmenusAssembly, dllPath);
			}
			catch (System.Exception ex)
			{
				result = ex.Message;
			}
			return result;
		}
	}
}
