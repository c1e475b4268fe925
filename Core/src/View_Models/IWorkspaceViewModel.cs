using Core.View_Models.Glyph_Set;
using ReactiveUI;

namespace Core.View_Models
{
    public interface IWorkspaceViewModel
    {
        /// <summary>
        /// The glyphs of every glyph set of the workspace.
        /// </summary>
        ReactiveList<IGlyphViewModel> Glyphs { get; }
    }
}
