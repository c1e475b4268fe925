/*
 * Disposable view of a layout element with settable scale and snap tolerance.
 */
using System;
using Core.View_Models.Layout;

namespace CardEditor.Views.Layout
{
	public interface IElementView : IDisposable
	{
		ElementViewModel ViewModel { get; }
		float Scale { set; }
		float SnapTolerance { set; }
	}
}
