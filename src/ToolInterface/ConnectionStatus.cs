/*
 * Three connection states, each given its own brush by ConnectionStatusToBrushConverter.
 */
namespace DordeRo.ToolInterface;

public enum ConnectionStatus
{
    Disconnected,
    Connected,
    ConnectedError
}
