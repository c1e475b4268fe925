// Stand-in for the ReactiveList<T> collection of ReactiveUI 7, which the served ReactiveUI 20 no
// longer ships. Only the members that the project calls are here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    public interface IReadOnlyReactiveList<T> : IReadOnlyList<T>, INotifyCollectionChanged
    {
        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }

        IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged { get; }
    }

    /// <summary>
    /// A list raising one collection change per added or removed item, so that WPF item controls
    /// can follow it. While notifications are suppressed nothing is raised; one Reset follows.
    /// </summary>
    public class ReactiveList<T> : Collection<T>, IReadOnlyReactiveList<T>
    {
        readonly Subject<NotifyCollectionChangedEventArgs> _changed = new Subject<NotifyCollectionChangedEventArgs>();
        readonly Subject<IReactivePropertyChangedEventArgs<T>> _itemChanged = new Subject<IReactivePropertyChangedEventArgs<T>>();
        int _suppressed;
        bool _changeTrackingEnabled;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IObservable<NotifyCollectionChangedEventArgs> Changed => _changed;

        /// <summary>
        /// Property changes of the items, while ChangeTrackingEnabled is on.
        /// </summary>
        public IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged => _itemChanged;

        public bool ChangeTrackingEnabled
        {
            get { return _changeTrackingEnabled; }
            set
            {
                if (value == _changeTrackingEnabled)
                {
                    return;
                }
                _changeTrackingEnabled = value;
                foreach (var item in this)
                {
                    Track(item, value);
                }
            }
        }

        /// <summary>
        /// Items are added one at a time, so each one raises its own Add. ReactiveUI 7's AddRange
        /// instead raises a single Reset when the batch is large compared with the list.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Add(item);
            }
        }

        public void RemoveAll(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Remove(item);
            }
        }

        public IDisposable SuppressChangeNotifications()
        {
            _suppressed++;
            return Disposable.Create(() =>
            {
                _suppressed--;
                Reset();
            });
        }

        public void Reset()
        {
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Track(item, _changeTrackingEnabled);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Track(item, false);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Track(old, false);
            Track(item, _changeTrackingEnabled);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Track(item, false);
            }
            base.ClearItems();
            Reset();
        }

        void Raise(NotifyCollectionChangedEventArgs args)
        {
            if (_suppressed > 0)
            {
                return;
            }
            CollectionChanged?.Invoke(this, args);
            _changed.OnNext(args);
        }

        void Track(T item, bool on)
        {
            if (!(item is INotifyPropertyChanged notifier))
            {
                return;
            }
            notifier.PropertyChanged -= ItemPropertyChanged;
            if (on)
            {
                notifier.PropertyChanged += ItemPropertyChanged;
            }
        }

        void ItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_suppressed == 0)
            {
                _itemChanged.OnNext(new ReactivePropertyChangedEventArgs<T>((T)sender, args.PropertyName));
            }
        }
    }
}
