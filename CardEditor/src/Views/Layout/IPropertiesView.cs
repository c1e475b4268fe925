using System;

namespace CardEditor.Views.Layout
{
	/// <summary>
	/// The properties of the selected element; disposed when another element is selected.
	/// </summary>
	public interface IPropertiesView : IDisposable
	{
	}
}
