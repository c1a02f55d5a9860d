/*
 * Hosts one child visual per visible FormattedLine of a TextView. SetTextLines stores the lines,
 * builds a colorizer for the parent's theme, and requests an arrange pass. The next
 * ArrangeOverride reconciles child visuals with line visibility and can queue background syntax
 * highlighting that redraws visible lines. The _children list is what WPF reads through
 * VisualChildrenCount and GetVisualChild, so it must match the AddVisualChild and
 * RemoveVisualChild calls.
 */
using ColorCode;
using ColorCode.Styling;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Atlassian.GutenbergTextView
{
    /// <summary>
    /// Defines the visual content of the editor.
    /// This layer is the component that stacks all the visible line on
    /// top of each other.
    /// Each parent object has its own TextContentLayer element.
    /// As visual elements are in the visual tree, to make instructions
    /// async, we have to explicitly call BeginInvoke on the UI dispatcher.
    /// </summary>
    internal class TextContentLayer : FrameworkElement
    {
        private List<FormattedLine> _textLines;
        private bool _needRefresh;
        private TextView _parentView;
        private TextViewColorizer _textColorizer;
        /// <summary>
        /// Language ids are matched exactly and case-sensitively; any id listed here skips
        /// colorizing but still gets the redraw pass.
        /// </summary>
        private readonly HashSet<string> DisallowedSyntaxLang = new HashSet<string> {
            "css"
        };


        internal List<Visual> _children = new List<Visual>();
        public TextContentLayer(TextView parent)
        {
            this._parentView = parent;
        }

        #region public members

        protected override int VisualChildrenCount
        {
            get { return this._children.Count; }
        }

        /// <summary>
        /// Sets the lines to display and schedules a refresh of the visuals
        /// </summary>
        public void SetTextLines(List<FormattedLine> textLines)
        {
            StyleDictionary dictionary = StyleDictionary.DefaultLight;
            // Only the exact value "Dark" picks the dark styles; any other value, including null,
            // gives the light ones.
            if (this._parentView.CodeHighlightTheme == "Dark")
            {
                dictionary = StyleDictionary.DefaultDark;
            }
            this._textColorizer = new TextViewColorizer(dictionary, null);
            this._textLines = textLines;
            // The flag makes the next arrange pass rebuild the visuals once. Visibility changes
            // made later through SetVisibleArea are picked up only when this method is called
            // again.
            this._needRefresh = true;
            this.InvalidateArrange();
        }

        #endregion //public members

        #region private members

        private void UpdateTextVisuals()
        {
            // Reconciliation takes three passes. First, collect the visuals of visible lines,
            // dropping those of hidden lines. Next, detach current children not in that set and
            // mark the kept ones false. Finally, attach the entries still marked true, which are
            // the new visuals.
            var visualList = new List<Visual>(this._textLines.Count);
            var keepVisuals = new Dictionary<Visual, bool>(this._textLines.Count);
            for (int i = 0; i < this._textLines.Count; i++)
            {
                var formatted = this._textLines[i];
                if (!formatted.Visible)
                {
                    formatted.RemoveVisual();
                    continue;
                }
                var v = formatted.GetOrCreateVisual();
                visualList.Add(v);
                // Dictionary.Add throws on a repeated key, so the same FormattedLine must not
                // appear twice in the list.
                keepVisuals.Add(v, true);
            }
            for (int i = 0; i < this._children.Count; i++)
            {
                var v = this._children[i];
                if (keepVisuals.ContainsKey(v))
                {
                    // Already a child, nothing to add
                    keepVisuals[v] = false;
                }
                else
                {
                    this.RemoveVisualChild(v);
                }
            }
            foreach (var kvp in keepVisuals)
            {
                if (kvp.Value)
                {
                    // This is a new visual
                    this.AddVisualChild(kvp.Key);
                }
            }
            // Children are replaced with the visible visuals in line order, which keeps
            // GetVisualChild consistent with the attached set.
            this._children = visualList;
        }

        private void RemoveTextVisuals()
        {
            // With no lines set yet, there is nothing to detach.
            if (this._textLines == null)
            {
                return;
            }
            foreach (var text in this._textLines)
            {
                text.RemoveVisual();
            }
            foreach (var visual in this._children)
            {
                this.RemoveVisualChild(visual);
            }
            this._children.Clear();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this._needRefresh)
            {
                this.UpdateTextVisuals();
                if (this._parentView.EnableCodeHighlighting)
                {
                    // Highlighting runs after the visuals exist, because its pass redraws each
                    // visible line's visual.
                    this.QueueSyntaxHighlighting();
                }
                this._needRefresh = false;
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        private void QueueSyntaxHighlighting()
        {
            var action = new Action(
                () =>
                {
                    // The work runs later at Background priority and checks visibility at that
                    // moment; a layer that is not visible then skips both colorizing and
                    // redrawing.
                    if (!this.IsVisible)
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(this._parentView.CodeHighlightLanguage)
                        && !this.DisallowedSyntaxLang.Contains(this._parentView.CodeHighlightLanguage))
                    {
                        // An unknown language id returns null, so the lines keep their current
                        // colors but are still redrawn.
                        var language = Languages.FindById(this._parentView.CodeHighlightLanguage);
                        if (language != null)
                        {
                            // The colorizer works on the list in _textLines when the action runs,
                            // so it uses whatever list is current at that point.
                            this._textColorizer.FormatLine(language, this._textLines);
                        }
                    }
                    foreach (var t in this._textLines)
                    {
                        if (!t.Visible)
                        {
                            continue;
                        }
                        // Redrawing applies the foreground ranges set by the colorizer to the
                        // on-screen visuals.
                        t.Visual.RenderText();
                    }
                });
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.Background);
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= this._children.Count)
            {
                // WPF asks only for indices below VisualChildrenCount; anything else throws.
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return this._children[index];
        }

        #endregion //private members
    }
}
