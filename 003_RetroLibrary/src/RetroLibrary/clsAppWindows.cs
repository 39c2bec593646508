using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RetroLibrary
{
    public class clsAppWindows
    {
        /// <summary>
        /// Every descendant of the parent in the visual tree that is of type T.
        /// </summary>
        public static IEnumerable<T> findChildCtrls<T>(DependencyObject depParent) where T : DependencyObject
        {
            if (depParent == null) yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depParent); i++)
            {
                DependencyObject depChild = VisualTreeHelper.GetChild(depParent, i);
                if (depChild is T)
                    yield return (T)depChild;

                foreach (T childOfChild in findChildCtrls<T>(depChild))
                    yield return childOfChild;
            }
        }
    }
}
