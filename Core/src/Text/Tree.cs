/*
 * Builds a node tree from markup text and keeps its glyph nodes bound to the workspace's glyph
 * view models. Parse wraps the text in a root element and reads text, glyph and font elements into
 * nodes. When the markup is not valid XML, it falls back to a single text node. Every glyph node
 * is also recorded in a flat list so it can be matched by Id against the workspace. A handler on
 * the workspace's glyph collection rebinds those nodes as glyphs change, and disposing the tree
 * unhooks that handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Core.Util;
using Core.View_Models;
using Core.View_Models.Glyph_Set;

namespace Core.Text
{
    public class Tree : Container
    {
        /// <summary>
        /// The workspace must not be null, because the constructor subscribes to its glyph
        /// collection at once.
        /// </summary>
        IWorkspaceViewModel _workspaceViewModel;
        /// <summary>
        /// A flat list of every glyph node at any depth, so matching by Id does not need to walk
        /// the tree.
        /// </summary>
        List<GlyphNode> _glyphs = new List<GlyphNode>();

        public IReadOnlyList<GlyphNode> Glyphs => _glyphs;

        public Tree(IWorkspaceViewModel workspace)
        {
            _workspaceViewModel = workspace;
            _workspaceViewModel.Glyphs.CollectionChanged += GlyphsChangedHandler;
        }

        protected override void DoDispose(bool finalize)
        {
            // Without this unsubscription, the workspace's collection would keep referencing the
            // tree through the handler and keep updating its glyph nodes.
            _workspaceViewModel.Glyphs.CollectionChanged -= GlyphsChangedHandler;
            base.DoDispose(finalize);
        }

        public void Parse(string text)
        {
            // Notifications are held back while the children are rebuilt, and a single Reset is
            // raised at the end. Observers therefore see only the finished tree, not each
            // intermediate change.
            using ( Children.SuppressChangeNotifications() )
            {
                // Dispose all children
                foreach (var node in Children)
                {
                    node.Dispose(false);
                }
                Children.Clear();
                // Old glyph nodes are unbound first, which also disposes their Image
                // subscriptions.
                _glyphs.ForEach(glyph => { glyph.GlyphViewModel = null; });
                _glyphs.Clear();

                // Parse text.
                var root = $"<root>{text}</root>";
                try
                {
                    var element = XElement.Parse(root, LoadOptions.PreserveWhitespace);
                    PopulateContainer(this, element.FirstNode);
                }
                catch (XmlException)
                {
                    // XElement.Parse throws before any nodes are added, so the whole raw text,
                    // tags included, becomes one text node.
                    Children.Add(new TextNode {Text = text});
                }
                // Binding happens after the tree is built. A glyph with no matching view model
                // stays null until the workspace gains one, which the collection handler picks up.
                _glyphs.ForEach(glyph => { glyph.GlyphViewModel = _workspaceViewModel.Glyphs.FirstOrDefault(gvm => gvm.Id == glyph.Id); });
            }
            Children.Reset();
        }

        void PopulateContainer(Container container, XNode firstNode)
        {
            // Walks sibling nodes in document order. Any other node kind, such as comments or
            // unknown elements, is skipped together with its content.
            for ( var node = firstNode; node != null; node = node.NextNode)
            {
                var textNode = node as XText;
                var elementNode = node as XElement;
                if (textNode != null)
                {
                    container.Children.Add(new TextNode {Text = textNode.Value});
                }
                else if (elementNode != null)
                {
                    // Element names match regardless of case or namespace, as IsNamed compares
                    // only local names.
                    if (elementNode.IsNamed("glyph"))
                    {
                        var name = elementNode.GetAttributeValue("name");
                        // A glyph element with a missing or blank name produces no node.
                        if ( !string.IsNullOrEmpty(name) )
                        {
                            var glyphNode = new GlyphNode(name);
                            container.Children.Add(glyphNode);
                            _glyphs.Add(glyphNode);
                        }
                    }
                    else if (elementNode.IsNamed("font"))
                    {
                        var fontElement = new FontSpan();

                        var fontName = elementNode.GetAttributeValue("name");
                        if (!string.IsNullOrEmpty(fontName))
                        {
                            fontElement.Font.Name = fontName;
                        }

                        float sz;
                        // Unparsable sizes are ignored, and so are sizes of zero or less, which
                        // Font.Size refuses.
                        if ( float.TryParse(elementNode.GetAttributeValue("size"), out sz) && sz > 0 )
                        {
                            fontElement.Font.Size = sz;
                        }
                        bool fontBool;
                        if (bool.TryParse(elementNode.GetAttributeValue("bold"), out fontBool))
                        {
                            fontElement.Font.Bold = fontBool;
                        }
                        if (bool.TryParse(elementNode.GetAttributeValue("italics"), out fontBool))
                        {
                            fontElement.Font.Italics = fontBool;
                        }
                        // The color attribute is passed to Color.Parse whether or not it is
                        // present, and the result is stored as is.
                        fontElement.Color = Drawing.Color.Parse(elementNode.GetAttributeValue("color"));
                        container.Children.Add(fontElement);
                        // A font element's children are read recursively into the span, so fonts
                        // can nest to any depth.
                        if (elementNode.FirstNode != null)
                        {
                            PopulateContainer(fontElement, elementNode.FirstNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Added models bind to nodes with the same Id, and removed models unbind the nodes holding
        /// that exact instance. Replace does both. Reset rebinds every node by looking up its Id in
        /// the current collection.
        /// </summary>
        void GlyphsChangedHandler(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch ( args.Action )
            {
                case NotifyCollectionChangedAction.Add:
                    // The foreach casts each item to GlyphViewModel, so an item of any other type
                    // would throw InvalidCastException.
                    foreach (GlyphViewModel newItem in args.NewItems)
                    {
                        _glyphs.Where(glyphNode => glyphNode.Id == newItem.Id)
                            .ForEach(glyphNode => { glyphNode.GlyphViewModel = newItem; });
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (GlyphViewModel oldItem in args.OldItems)
                    {
                        _glyphs.Where(glyphNode => glyphNode.GlyphViewModel == oldItem)
                            .ForEach(glyphNode => { glyphNode.GlyphViewModel = null; });
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (GlyphViewModel oldItem in args.OldItems)
                    {
                        _glyphs.Where(glyphNode => glyphNode.GlyphViewModel == oldItem)
                            .ForEach(glyphNode => { glyphNode.GlyphViewModel = null; });
                    }
                    foreach (GlyphViewModel newItem in args.NewItems)
                    {
                        _glyphs.Where(glyphNode => glyphNode.Id == newItem.Id)
                            .ForEach(glyphNode => { glyphNode.GlyphViewModel = newItem; });
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // do nothing
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (var glyphNode in _glyphs)
                    {
                        glyphNode.GlyphViewModel = _workspaceViewModel.Glyphs.FirstOrDefault(glyph => glyph.Id == glyphNode.Id);
                    }
                    break;
            }
        }
    }
}
