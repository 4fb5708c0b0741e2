using System;

namespace DordeRo.ToolInterface
{
    /// <summary>
    /// Thrown for any DLL status other than DLL_OK, unless the caller ignores errors. The connect
    /// loop treats it as a lost connection.
    /// </summary>
    public class InterfaceDllException: Exception
    {
        public InterfaceDllException(E_DLL_STATUS status, string functionName) :
            base($"An error occured in the Interface DLL: {status}. Operation: {functionName}") { }
    }
}
