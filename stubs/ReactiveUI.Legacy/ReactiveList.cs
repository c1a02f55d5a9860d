// Stand-in for ReactiveUI.Legacy's ReactiveList, which ReactiveUI no longer ships: an observable
// collection that reports count changes and, with change tracking on, property changes of its items.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI.Legacy
{
	public interface IReactiveList<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		new int Count { get; }
		IObservable<int> CountChanged { get; }
		IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged { get; }
		bool ChangeTrackingEnabled { get; set; }
		void AddRange(IEnumerable<T> items);
	}

	public class ReactiveList<T> : ObservableCollection<T>, IReactiveList<T>
	{
		private readonly Subject<IReactivePropertyChangedEventArgs<T>> _itemChanged = new Subject<IReactivePropertyChangedEventArgs<T>>();
		private bool _changeTrackingEnabled;

		public ReactiveList()
		{
		}

		public ReactiveList(IEnumerable<T> items) : base(items ?? new T[0])
		{
		}

		public IObservable<int> CountChanged =>
			Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => PropertyChanged += h, h => PropertyChanged -= h)
				.Where(e => e.EventArgs.PropertyName == nameof(Count)).Select(_ => Count);

		public IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged => _itemChanged;

		public bool ChangeTrackingEnabled
		{
			get => _changeTrackingEnabled;
			set
			{
				if (_changeTrackingEnabled == value) return;
				_changeTrackingEnabled = value;
				foreach (var item in this)
				{
					if (value) Track(item); else Untrack(item);
				}
			}
		}

		public void AddRange(IEnumerable<T> items)
		{
			foreach (var item in items) Add(item);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			if (_changeTrackingEnabled) Track(item);
		}

		protected override void SetItem(int index, T item)
		{
			if (_changeTrackingEnabled) { Untrack(this[index]); Track(item); }
			base.SetItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			if (_changeTrackingEnabled) Untrack(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			if (_changeTrackingEnabled) foreach (var item in this) Untrack(item);
			base.ClearItems();
		}

		private void Track(T item)
		{
			if (item is INotifyPropertyChanged npc) npc.PropertyChanged += OnItemPropertyChanged;
		}

		private void Untrack(T item)
		{
			if (item is INotifyPropertyChanged npc) npc.PropertyChanged -= OnItemPropertyChanged;
		}

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			_itemChanged.OnNext(new ReactivePropertyChangedEventArgs<T>((T)sender, e.PropertyName));
		}
	}
}
