// Stands in for XFExpandableListView.Cells.ExpandableGroupView: the root view of a group header (or footer); a tap on a
// header expands or collapses its group in the ExpandableCollectionView that shows it.
using Xamarin.Forms;
using XFExpandableListView.Controls;

namespace XFExpandableListView.Cells
{
    public class ExpandableGroupView : ContentView
    {
        internal void MarkAsGroupHeader()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                Element parent = Parent;
                while (parent != null && !(parent is ExpandableCollectionView))
                    parent = parent.Parent;
                ((ExpandableCollectionView)parent)?.ToggleGroup(BindingContext);
            };
            GestureRecognizers.Add(tap);
        }
    }
}
