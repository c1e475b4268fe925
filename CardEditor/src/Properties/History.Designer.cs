namespace CardEditor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class History : global::System.Configuration.ApplicationSettingsBase {
        
        private static History defaultInstance = ((History)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new History())));
        
        public static History Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public WorkspaceHistory RecentDocuments {
            get {
                return ((WorkspaceHistory)(this["RecentDocuments"]));
            }
            set {
                this["RecentDocuments"] = value;
            }
        }
    }
}
