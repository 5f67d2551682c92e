using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MiniXMenusInstaller
{
  [Serializable]
  public class AssemblyRegistrar : MarshalByRefObject
  {
    /// <summary>
    /// Registers xmenusPath first, then dllPath; if the first fails the second is never attempted.
    /// Returns null on success, otherwise the exception message.
    /// </summary>
    public string Register(string xmenusPath, string dllPath)
    {
      string errorMessage = null;
      try
      {
        RegistrationServices regAsm = new RegistrationServices();

        Assembly currentAssembly = System.Reflection.Assembly.LoadFile(xmenusPath);
        // SetCodeBase records the file's location in the registry, so COM clients can load it from
        // that path.
        regAsm.RegisterAssembly(currentAssembly, AssemblyRegistrationFlags.SetCodeBase);

        currentAssembly = System.Reflection.Assembly.LoadFile(dllPath);
        regAsm.RegisterAssembly(currentAssembly, AssemblyRegistrationFlags.SetCodeBase);
      }
      catch (Exception ea)
      {
        errorMessage = ea.Message;
      }
      return errorMessage;

    }

    public string Unregister(string xmenusPath, string dllPath)
    {
      string errorMessage = null;
      try
      {
        RegistrationServices regAsm = new RegistrationServices();

        Assembly currentAssembly = System.Reflection.Assembly.LoadFile(xmenusPath);
        // A failure here leaves dllPath registered, since its step is skipped.
        regAsm.UnregisterAssembly(currentAssembly);

        currentAssembly = System.Reflection.Assembly.LoadFile(dllPath);
        regAsm.UnregisterAssembly(currentAssembly);
      }
      catch (Exception ea)
      {
        errorMessage = ea.Message;
      }
      return errorMessage;
    }
  }
}
