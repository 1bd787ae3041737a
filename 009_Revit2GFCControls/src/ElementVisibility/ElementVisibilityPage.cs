/*
 * Serves one WPF page as a Revit dockable pane. LoadData rebuilds the page's content from a newly
 * loaded VisibilityTree, with storey ticks first and then type ticks under their GLD type
 * headings. UpLoad has the tree's tables stored in the document.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace Revit2GFCControls.ElementVisibility
{
    /// <summary>
    /// The element-visibility pane: shows the ticks of VisibilityTree, which does the work.
    /// </summary>
    public class ElementVisibilityPage : Page, IDockablePaneProvider
    {
        static ElementVisibilityPage current;

        public static ElementVisibilityPage Current()
        {
            // The page is created once and never replaced, so the object that SetupDockablePane
            // hands to Revit is the same one that LoadData later refills.
            if (current == null)
                current = new ElementVisibilityPage();
            return current;
        }

        private ElementVisibilityPage()
        {
            Title = "构件显隐";
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
        }

        /// <summary>Shows the ticks of the loaded document.</summary>
        public void LoadData()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(6) };
            VisibilityTree tree = VisibilityTree.Load();
            // With no document loaded, the page shows an empty panel, which clears the ticks of
            // any earlier document.
            if (tree != null)
            {
                panel.Children.Add(new TextBlock { Text = "楼层", FontWeight = FontWeights.Bold });
                foreach (VisibilityItem storey in tree.Storeys)
                    panel.Children.Add(Tick(storey, 8));
                panel.Children.Add(new TextBlock { Text = "构件类型", FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 0) });
                foreach (KeyValuePair<string, List<VisibilityItem>> group in tree.Types)
                {
                    // Types without a GLD type share the empty key, so that group gets a readable
                    // heading.
                    panel.Children.Add(new TextBlock { Text = group.Key == "" ? "(未设置导出类型)" : group.Key, Margin = new Thickness(8, 4, 0, 0) });
                    foreach (VisibilityItem type in group.Value)
                        panel.Children.Add(Tick(type, 16));
                }
            }
            Content = new ScrollViewer { Content = panel };
        }

        /// <param name="upload">Every caller passes true and none shows what false would change, so
        /// it is not read.</param>
        public void UpLoad(bool upload)
        {
            VisibilityTree.UpLoad();
        }

        static CheckBox Tick(VisibilityItem item, double indent)
        {
            CheckBox box = new CheckBox { Content = item.Name, IsChecked = item.Visible, Margin = new Thickness(indent, 2, 0, 0) };
            // Click is raised only by the user and not when IsChecked is set in code, so building
            // the boxes applies nothing.
            box.Click += (s, e) => item.Visible = box.IsChecked == true;
            return box;
        }
    }
}
