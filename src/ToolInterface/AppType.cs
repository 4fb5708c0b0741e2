/*
 * Byte-backed enum with Boot as 0 and App as 1.
 */
namespace DordeRo.ToolInterface;

public enum AppType : byte
{
    Boot,
    App,
}
