/*
 * Holds a Unity-serializable list of Jsonable wrappers, so objects of mixed types can live in one
 * serialized field. Apart from the indexer, the public methods take and return the unwrapped
 * objects. Adding wraps each item, lookup and removal compare the wrapped Object values, and the
 * generic getters filter by runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Json
{
    using UnityEngine;

    [Serializable]
    public class JsonableList
    {
        [HideInInspector, SerializeField]
        private List<Jsonable> jsonItems;

        public JsonableList()
        {
            this.jsonItems = new List<Jsonable>();
        }

        public Jsonable this[int index]
        {
            get
            {
                return this.jsonItems[index];
            }
            set
            {
                this.jsonItems[index] = value;
            }
        }

        public int Count
        {
            get { return this.jsonItems.Count; }
        }

        public void Add(object item)
        {
            this.jsonItems.Add(new Jsonable(item));
        }

        public void Clear()
        {
            this.jsonItems.Clear();
        }

        public bool Contains(object item)
        {
            // Compares the unwrapped objects with their default equality, so value types match by
            // value.
            return this.jsonItems.Select(json => json.Object).Contains(item);
        }

        public IEnumerator GetEnumerator()
        {
            return this.jsonItems.Select(json => json.Object).GetEnumerator();
        }

        public Jsonable Get(object item)
        {
            // Returns the first wrapper whose object equals item, or null when none does.
            return this.jsonItems.Where(json => json.Object.Equals(item)).FirstOrDefault();
        }

        public bool Remove(object item)
        {
            // Removes only the first matching wrapper; any duplicates stay in the list.
            return this.jsonItems.Remove(Get(item));
        }

        public void RemoveAt(int index)
        {
            this.jsonItems.RemoveAt(index);
        }

        public T GetItem<T>()
        {
            // Returns the first object of runtime type T, or default(T) (null or zero) when none
            // matches.
            return this.jsonItems.Where(json => json.Object is T).Select(json => (T)json.Object).FirstOrDefault();
        }

        public T[] GetItems<T>()
        {
            return this.jsonItems.Where(json => json.Object is T).Select(json => (T)json.Object).ToArray();
        }

        /// <summary>
        /// Appends only items not already in list, so a second call adds nothing new; entries
        /// already in list are kept.
        /// </summary>
        public void CopyTo<T>(List<T> list)
        {
            foreach (var obj in this.GetItems<T>())
            {
                if (!list.Contains(obj))
                {
                    list.Add(obj);
                }
            }
        }
    }
}
