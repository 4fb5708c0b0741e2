/*
 * Byte-backed enum running from None at 0 to Error at 4.
 */
namespace DordeRo.ToolInterface;

public enum DeviceVariant : byte
{
    None,
    GKH,
    GPH,
    GLH,
    Error
}
