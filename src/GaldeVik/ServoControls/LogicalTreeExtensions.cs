/*
 * FindLogicalChildren walks the logical tree below an element, depth first, and yields every
 * element of type T it meets, including those inside a match. The wizard pages use it to disable
 * and re-enable their buttons.
 */
using System.Collections.Generic;
using System.Windows;

namespace GaldeVik.ServoControls
{
    public static class LogicalTreeExtensions
    {
        public static IEnumerable<T> FindLogicalChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject childObject = child as DependencyObject;
                if (childObject == null) continue;
                if (childObject is T) yield return (T)childObject;
                foreach (T descendant in childObject.FindLogicalChildren<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
