#region Using Directives

using System.Windows;

using CardEditor.Dialogs;
using CardEditor.Windows;

using Core.Extensions.IO;
using Core.IO;
using Core.IO.Template;
using Core.Models;
using Core.Utility.Capture;
using Core.View_Models;
using Core.View_Models.Components;
using Core.View_Models.Components.Visuals;
using Core.View_Models.Visuals;

using ReactiveUI;
using Xceed.Wpf.AvalonDock;

#endregion
