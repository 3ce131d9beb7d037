using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Common.Helpers
{
    public static class NameScopeHelper
    {
        #region Methods

        /// <summary>
        /// Gives the name the object is registered under in the nearest name scope at or above
        /// scopeElement (the element itself when scopeElement is null), which is the scope
        /// FrameworkElement.FindName and Storyboard use to resolve target names. Null when the
        /// object is not registered there.
        /// </summary>
        public static string FindElementName(object element, DependencyObject scopeElement)
        {
            var current = scopeElement ?? element as DependencyObject;
            while (current != null)
            {
                var nameScope = NameScope.GetNameScope(current);
                if (nameScope != null)
                {
                    if (nameScope is IEnumerable<KeyValuePair<string, object>> entries)
                    {
                        foreach (var entry in entries)
                        {
                            if (ReferenceEquals(entry.Value, element))
                            {
                                return entry.Key;
                            }
                        }
                    }

                    return null;
                }

                current = LogicalTreeHelper.GetParent(current)
                          ?? (current is Visual || current is Visual3D ? VisualTreeHelper.GetParent(current) : null);
            }

            return null;
        }

        #endregion
    }
}
