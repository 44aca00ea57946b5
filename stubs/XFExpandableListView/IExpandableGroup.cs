// Stands in for XFExpandableListView.Abstractions.IExpandableGroup: a group with an id, an expanded flag, and an empty
// copy of itself that a list shows while the group is collapsed.
using System;

namespace XFExpandableListView.Abstractions
{
    public interface IExpandableGroup
    {
        Guid Id { get; }

        bool IsExpanded { get; set; }

        IExpandableGroup NewInstance();
    }
}
