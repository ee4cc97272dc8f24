#pragma warning disable 1591

namespace UiPath.Terminal.View {
    
    
    /// <summary>
    /// TerminalView
    /// </summary>
    public partial class TerminalView : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #line 114 "..\..\..\View\TerminalView.xaml"
        internal System.Windows.Controls.TextBlock statusBarInfo;
        
        #line default
        #line hidden
        
        #line 115 "..\..\..\View\TerminalView.xaml"
        internal System.Windows.Controls.TextBlock statusBarPosition;
        
        #line default
        #line hidden
        
        #line 199 "..\..\..\View\TerminalView.xaml"
        internal UiPath.Terminal.View.TerminalViewControl terminalMirror;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.6.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/UiPath.Terminal;component/view/terminalview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.6.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.statusBarInfo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.statusBarPosition = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.terminalMirror = ((UiPath.Terminal.View.TerminalViewControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
