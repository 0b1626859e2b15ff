#pragma warning disable 1591

namespace WelvaVex.UI.Pages {
    
    
    /// <summary>
    /// PortEditPage
    /// </summary>
    public partial class PortEditPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        
        #line 27 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.TextBox localPortView;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.RichTextBox errorView;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton switchView;
        
        #line default
        #line hidden
        
        
        #line 58 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.TextBlock switchTextView;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.TextBox searchView;
        
        #line default
        #line hidden
        
        
        #line 100 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.Grid deviceListHolderView;
        
        #line default
        #line hidden
        
        
        #line 103 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.Grid loadErrorView;
        
        #line default
        #line hidden
        
        
        #line 123 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.ListView deviceListView;
        
        #line default
        #line hidden
        
        
        #line 134 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.Grid noContentView;
        
        #line default
        #line hidden
        
        
        #line 153 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.TextBox remotePortView;
        
        #line default
        #line hidden
        
        
        #line 163 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.ComboBox remotePortComboBox;
        
        #line default
        #line hidden
        
        
        #line 167 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.RichTextBox remotePortPrompt;
        
        #line default
        #line hidden
        
        
        #line 181 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.RichTextBox upgradeView;
        
        #line default
        #line hidden
        
        
        #line 200 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.Button cancelButton;
        
        #line default
        #line hidden
        
        
        #line 203 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal System.Windows.Controls.Button assignButton;
        
        #line default
        #line hidden
        
        
        #line 207 "..\..\..\UI\Pages\PortEditPage.xaml"
        internal WelvaVex.UI.Controls.SubscribeControl subscribeControl;
        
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
            System.Uri resourceLocater = new System.Uri("/ObteRel;component/ui/pages/porteditpage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\UI\Pages\PortEditPage.xaml"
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
            
            #line 9 "..\..\..\UI\Pages\PortEditPage.xaml"
            ((WelvaVex.UI.Pages.PortEditPage)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Page_Loaded);
            
            #line default
            #line hidden
            
            #line 10 "..\..\..\UI\Pages\PortEditPage.xaml"
            ((WelvaVex.UI.Pages.PortEditPage)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.Page_Unloaded);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 23 "..\..\..\UI\Pages\PortEditPage.xaml"
            ((System.Windows.Controls.Image)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.backButton_MouseDown);
            
            #line default
            #line hidden
            return;
            case 3:
            this.localPortView = ((System.Windows.Controls.TextBox)(target));
            
            #line 29 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.localPortView.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.localPortView_TextChanged);
            
            #line default
            #line hidden
            return;
            case 4:
            this.errorView = ((System.Windows.Controls.RichTextBox)(target));
            return;
            case 5:
            
            #line 34 "..\..\..\UI\Pages\PortEditPage.xaml"
            ((System.Windows.Documents.Underline)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.portHintMouseDown);
            
            #line default
            #line hidden
            return;
            case 6:
            this.switchView = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 55 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.switchView.Unchecked += new System.Windows.RoutedEventHandler(this.switchView_Unchecked);
            
            #line default
            #line hidden
            
            #line 56 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.switchView.Checked += new System.Windows.RoutedEventHandler(this.switchView_Checked);
            
            #line default
            #line hidden
            return;
            case 7:
            this.switchTextView = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 8:
            this.searchView = ((System.Windows.Controls.TextBox)(target));
            
            #line 78 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.searchView.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.searchView_TextChanged);
            
            #line default
            #line hidden
            return;
            case 9:
            this.deviceListHolderView = ((System.Windows.Controls.Grid)(target));
            return;
            case 10:
            this.loadErrorView = ((System.Windows.Controls.Grid)(target));
            return;
            case 11:
            
            #line 109 "..\..\..\UI\Pages\PortEditPage.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ReloadClick);
            
            #line default
            #line hidden
            return;
            case 12:
            this.deviceListView = ((System.Windows.Controls.ListView)(target));
            
            #line 125 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.deviceListView.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.deviceListView_SelectionChanged);
            
            #line default
            #line hidden
            
            #line 130 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.deviceListView.KeyDown += new System.Windows.Input.KeyEventHandler(this.deviceListView_KeyDown);
            
            #line default
            #line hidden
            return;
            case 13:
            this.noContentView = ((System.Windows.Controls.Grid)(target));
            return;
            case 14:
            this.remotePortView = ((System.Windows.Controls.TextBox)(target));
            return;
            case 15:
            this.remotePortComboBox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 165 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.remotePortComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.remotePortComboBox_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 16:
            this.remotePortPrompt = ((System.Windows.Controls.RichTextBox)(target));
            return;
            case 17:
            
            #line 172 "..\..\..\UI\Pages\PortEditPage.xaml"
            ((System.Windows.Documents.Underline)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.portListMouseDown);
            
            #line default
            #line hidden
            return;
            case 18:
            this.upgradeView = ((System.Windows.Controls.RichTextBox)(target));
            
            #line 182 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.upgradeView.TouchUp += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.Upgrade_TouchUp);
            
            #line default
            #line hidden
            return;
            case 19:
            
            #line 189 "..\..\..\UI\Pages\PortEditPage.xaml"
            ((System.Windows.Documents.Underline)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.upgradeMouseDown);
            
            #line default
            #line hidden
            return;
            case 20:
            this.cancelButton = ((System.Windows.Controls.Button)(target));
            
            #line 200 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.cancelButton.Click += new System.Windows.RoutedEventHandler(this.cancelButton_Click);
            
            #line default
            #line hidden
            return;
            case 21:
            this.assignButton = ((System.Windows.Controls.Button)(target));
            
            #line 203 "..\..\..\UI\Pages\PortEditPage.xaml"
            this.assignButton.Click += new System.Windows.RoutedEventHandler(this.assignButton_Click);
            
            #line default
            #line hidden
            return;
            case 22:
            this.subscribeControl = ((WelvaVex.UI.Controls.SubscribeControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
