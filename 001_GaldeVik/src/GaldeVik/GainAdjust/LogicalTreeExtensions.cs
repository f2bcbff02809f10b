/*
 * Finds the elements of one type below an element in the logical tree, as the tuning wizard needs
 * to disable and re-enable the buttons of its pages. Children of any type are searched in turn, so
 * a Button inside a StackPanel inside a Grid is found.
 */
using System.Collections.Generic;
using System.Windows;

namespace GaldeVik.GainAdjust
{
    public static class LogicalTreeExtensions
    {
        public static IEnumerable<T> FindLogicalChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
                yield break;

            foreach (object child in LogicalTreeHelper.GetChildren(depObj))
            {
                DependencyObject depChild = child as DependencyObject;
                if (depChild == null)
                    continue;

                if (depChild is T found)
                    yield return found;

                foreach (T childOfChild in depChild.FindLogicalChildren<T>())
                    yield return childOfChild;
            }
        }
    }
}
