// Stands in for XFExpandableListView.Models.ExpandableGroup<T>: an observable group of items with an id and an expanded flag.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using XFExpandableListView.Abstractions;

namespace XFExpandableListView.Models
{
    public abstract class ExpandableGroup<T> : ObservableCollection<T>, IExpandableGroup
    {
        bool isExpanded;

        protected ExpandableGroup(Guid id)
        {
            Id = id;
        }

        protected ExpandableGroup(Guid id, List<T> items) : base(items)
        {
            Id = id;
        }

        public Guid Id { get; set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        public abstract IExpandableGroup NewInstance();

        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            CheckReentrancy();
            var startIndex = Count;
            var added = collection.ToList();
            foreach (var item in added)
                Items.Add(item);
            if (added.Count == 0)
                return;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            if (notificationMode == NotifyCollectionChangedAction.Add)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
            else
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
