#pragma warning disable 1591

namespace Daltetia.Host {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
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
            System.Uri resourceLocater = new System.Uri("/Daltetia.Host;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            Daltetia.Host.App app = new Daltetia.Host.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591

namespace XamlGeneratedNamespace {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Markup;

    [DebuggerNonUserCodeAttribute()]
    [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public sealed class GeneratedInternalTypeHelper : InternalTypeHelper {
        protected override object CreateInstance(Type type, CultureInfo culture) {
            return Activator.CreateInstance(type,
                        BindingFlags.NonPublic |
                        BindingFlags.Public |
                        BindingFlags.Instance |
                        BindingFlags.CreateInstance, null, null, culture);
        }
        protected override object GetPropertyValue(PropertyInfo propertyInfo, object target, CultureInfo culture) {
            return propertyInfo.GetValue(target, BindingFlags.Default, null, null, culture);
        }
        protected override void SetPropertyValue(PropertyInfo propertyInfo, object target, object value, CultureInfo culture) {
            propertyInfo.SetValue(target, value, BindingFlags.Default, null , null, culture);
        }
        protected override Delegate CreateDelegate(Type delegateType, object target, string handler) {
            return (Delegate) target.GetType().InvokeMember("_CreateDelegate", (BindingFlags.NonPublic |
                            (BindingFlags.Instance | BindingFlags.InvokeMethod)), null, target, new object[] {
                        delegateType,
                        handler}, null);
        }
        protected override void AddEventHandler(EventInfo eventInfo, object target, Delegate handler) {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}
