#pragma warning disable 1591

namespace WelvaVex.UI.Controls {
    
    
    /// <summary>
    /// BlockingProgressControl
    /// </summary>
    public partial class BlockingProgressControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 9 "..\..\..\UI\Controls\BlockingProgressControl.xaml"
        internal System.Windows.Controls.Border progressOverlay;
        
        #line default
        #line hidden
        
        
        #line 10 "..\..\..\UI\Controls\BlockingProgressControl.xaml"
        internal System.Windows.Controls.StackPanel progressContainer;
        
        #line default
        #line hidden
        
        
        #line 12 "..\..\..\UI\Controls\BlockingProgressControl.xaml"
        internal System.Windows.Controls.TextBlock progressText;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ObteRel;component/ui/controls/blockingprogresscontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\UI\Controls\BlockingProgressControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.progressOverlay = ((System.Windows.Controls.Border)(target));
            return;
            case 2:
            this.progressContainer = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 3:
            this.progressText = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
