namespace UiPath.Terminal.Activities
{
    /// <summary>
    /// The session activity that the designer offers in place of the deprecated TerminalSession:
    /// the same scope, set up through the connection dialog and the recorder of its designer.
    /// </summary>
    public class TerminalWizard : TerminalSession
    {
    }
}
