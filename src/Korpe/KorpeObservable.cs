/*
 * Keeps a dictionary from each item's kpID, artID and pID to the item, updated in every override
 * that changes the collection, so lookups by key do not scan the list. The key is read through a
 * cast to IKorpeArtikliKey before the base change, so an item that does not implement it throws
 * InvalidCastException and leaves the list untouched. Label summarises the list only when
 * updateLabel is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MSWData.KorpeTreking;

namespace SupervisorDashboards.Korpe
{
    /// <summary>
    /// The list is indexed by kpID, artID and pID, kept in step with the collection the way
    /// DirektnoOdvajanjeObservable keeps its index. Every T must implement IKorpeArtikliKey.
    /// </summary>
    public class KorpeObservable<T> : ObservableCollection<T>
    {
        private readonly Dictionary<Tuple<short, int, int?>, T> _inDic = new Dictionary<Tuple<short, int, int?>, T>();

        private string _label;

        /// <summary>
        /// How many basket lines and baskets the list holds and when it was last refreshed.
        /// </summary>
        public string Label
        {
            get { return _label; }
            private set
            {
                _label = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Label)));
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _inDic.Clear();
        }

        protected override void InsertItem(int index, T item)
        {
            var inKey = getKey((IKorpeArtikliKey)item);
            base.InsertItem(index, item);
            // A later item with the same key takes over that key's entry in the index.
            _inDic[inKey] = item;
        }

        protected override void RemoveItem(int index)
        {
            var inKey = getKey((IKorpeArtikliKey)base[index]);
            base.RemoveItem(index);
            _inDic.Remove(inKey);
        }

        protected override void SetItem(int index, T item)
        {
            var oldKey = getKey((IKorpeArtikliKey)base[index]);
            var inKey = getKey((IKorpeArtikliKey)item);
            base.SetItem(index, item);
            // The old key is removed before the new one is stored, so replacing an item with one
            // that has the same key keeps it indexed.
            _inDic.Remove(oldKey);
            _inDic[inKey] = item;
        }

        public T getItemByKey(IKorpeArtikliKey keyitem)
        {
            return _inDic.TryGetValue(getKey(keyitem), out var item) ? item : default(T);
        }

        public bool ContainsByKey(IKorpeArtikliKey keyitem)
        {
            return _inDic.ContainsKey(getKey(keyitem));
        }

        public void updateLabel()
        {
            // Example: rows 1:10:5 and 2:10 give "Redova: 2, korpi: 2", followed by the time in
            // 24-hour form.
            var korpe = this.Cast<IKorpeArtikliKey>().Select(i => i.kpID).Distinct().Count();
            Label = $"Redova: {Count}, korpi: {korpe}, osveženo u {DateTime.Now:HH:mm:ss}";
        }

        private static Tuple<short, int, int?> getKey(IKorpeArtikliKey item)
        {
            return item == null ? null : Tuple.Create(item.kpID, item.artID, item.pID);
        }
    }
}
