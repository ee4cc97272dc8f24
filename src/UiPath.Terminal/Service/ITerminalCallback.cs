/*
 * Declares the asynchronous notifications a terminal host sends back: connection status with its
 * result code, cursor moves, field edits with cursor, whole screens, errors and control keys.
 */
using System.Threading.Tasks;
using UiPath.CoreIpc;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Service
{
    public interface ITerminalCallback
    {
        Task ConnectionChanged(ConnectionStatus status, TerminalResultCode error);
        Task CursorChanged(CursorPosition cursor);
        Task FieldChanged(TerminalField field, CursorPosition cursor);
        Task ScreenChanged(ScreenData screenData);
        Task ErrorRaised(TerminalResultCode error);
        Task ControlKeyPressed(ControlKey key);
    }
}
