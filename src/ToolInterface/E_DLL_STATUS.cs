/*
 * Status codes: zero is OK, DLL_PROCESS is 1, and negatives are errors.
 */
namespace DordeRo.ToolInterface;

public enum E_DLL_STATUS
{
    DLL_PROCESS = 1,
    DLL_OK = 0,
    DLL_ERR = -1,
    DLL_ERR_OBJ = -2,
    DLL_ERR_PARAM = -3,
    DLL_ERR_TIMEOUT = -4,
    DLL_ERR_ABORT = -5
}
