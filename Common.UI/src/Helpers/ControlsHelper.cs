/*
 * Finds or inserts a transform of a given type in an element's RenderTransform or LayoutTransform,
 * and fills a TextBlock from XAML-formatted markup. Lookups search breadth-first through nested
 * TransformGroups. The find-or-add methods either extend an existing group or wrap the current
 * transform in a new group, append a fresh T, and search again so the caller gets the instance now
 * attached to the element.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace Common.Helpers
{
    public sealed class ControlsHelper
    {
        #region Constructors
        public ControlsHelper()
        {
        }
        #endregion

        #region 'RenderTransform/LayoutTransform' methods
        public static Window GetTopParentWindow(FrameworkElement frameworkElement) => Window.GetWindow(frameworkElement);

        public static T FindRenderTransform<T>(FrameworkElement frameworkElement) where T : Transform => FindChildTransform<T>(frameworkElement.RenderTransform);

        public static T FindLayoutTransform<T>(FrameworkElement frameworkElement) where T : Transform => FindChildTransform<T>(frameworkElement.LayoutTransform);

        /// <summary>
        /// Returns the root if it is already a T. Otherwise it returns the first T found in
        /// breadth-first order across nested TransformGroups, or null when there is none.
        /// </summary>
        private static T FindChildTransform<T>(Transform currentTransform) where T : Transform
        {
            var searchedTransform = currentTransform as T;

            if (searchedTransform == null && currentTransform != null && currentTransform is TransformGroup transformGroup)
            {
                var transformQueue = new Queue<TransformGroup>();

                transformQueue.Enqueue(transformGroup);

                var wasFound = false;

                // wasFound is needed because the inner break only leaves the for loop. Without the
                // flag, the queue would keep being drained and could overwrite the match.
                while (transformQueue.Count > 0 && !wasFound)
                {
                    var queuedTransform = transformQueue.Dequeue();

                    for (var i = 0; i < queuedTransform.Children.Count; i++)
                    {
                        searchedTransform = queuedTransform.Children[i] as T;

                        if (searchedTransform != null)
                        {
                            wasFound = true;

                            break;
                        }

                        // Nested groups are queued rather than searched at once, so shallower
                        // matches win over deeper ones.
                        transformGroup = queuedTransform.Children[i] as TransformGroup;

                        if (transformGroup != null)
                        {
                            transformQueue.Enqueue(transformGroup);
                        }
                    }
                }
            }

            return searchedTransform;
        }

        public static T FindOrAddRenderTransform<T>(FrameworkElement frameworkElement) where T : Transform, new()
        {
            var transform = frameworkElement.RenderTransform;

            var searchedTransform = FindChildTransform<T>(transform);

            if (searchedTransform == null)
            {
                // The property is reassigned because AddChildTransform may return a new group that
                // wraps the old transform. Searching again finds the new T, since it sits directly
                // in the root group's children.
                frameworkElement.RenderTransform = transform = AddChildTransform<T>(transform);

                searchedTransform = FindChildTransform<T>(transform);
            }

            return searchedTransform;
        }

        public static T FindOrAddLayoutTransform<T>(FrameworkElement frameworkElement) where T : Transform, new()
        {
            var transform = frameworkElement.LayoutTransform;

            var searchedTransform = FindChildTransform<T>(transform);

            if (searchedTransform == null)
            {
                // Follows the same flow as the render variant. Changing LayoutTransform affects
                // measure and arrange, not only rendering.
                frameworkElement.LayoutTransform = transform = AddChildTransform<T>(transform);

                searchedTransform = FindChildTransform<T>(transform);
            }

            return searchedTransform;
        }

        private static TransformGroup AddChildTransform<T>(Transform currentTransform) where T : Transform, new()
        {
            // An existing group is extended in place. Any other transform is wrapped as the first
            // child of a new group, so it still applies before the added T.
            if (currentTransform is not TransformGroup transformGroup)
            {
                transformGroup = new TransformGroup();

                // Null and the shared Identity instance are dropped rather than wrapped, since
                // neither changes the result.
                if (currentTransform != default && currentTransform != Transform.Identity)
                {
                    transformGroup.Children.Add(currentTransform);
                }
            }

            transformGroup.Children.Add(new T());

            return transformGroup;
        }
        #endregion

        #region 'TextBlock.Inlines' methods
        /// <summary>
        /// Parses the text as XAML content of a TextBlock, so markup such as Run, Bold or LineBreak
        /// becomes real inlines. These are appended after any inlines the target already holds, and
        /// malformed markup makes XamlReader.Load throw.
        /// </summary>
        public static void AssignFormattedText(TextBlock textBlock, string text)
        {
            var ctx = new ParserContext();

            // Maps the default namespace to the WPF presentation schema so that unprefixed element
            // names in the text resolve to WPF types.
            ctx.XmlnsDictionary.Add(string.Empty, @"http://schemas.microsoft.com/winfx/2006/xaml/presentation");

            text = $"<TextBlock>{text}</TextBlock>";

            var ms = new MemoryStream();

            using (var sw = new StreamWriter(ms))
            {
                sw.Write(text);

                // The writer buffers its output, so it is flushed and the stream rewound before
                // XamlReader reads from the start.
                sw.Flush();
                ms.Seek(0, SeekOrigin.Begin);

                if (XamlReader.Load(ms, ctx) is TextBlock source)
                {
                    // The parsed inlines are copied into an array before AddRange hands them to
                    // the target collection.
                    var inlines = new Inline[source.Inlines.Count];

                    source.Inlines.CopyTo(inlines, 0);

                    textBlock.Inlines.AddRange(inlines);
                }
            }
        }
        #endregion
    }
}
