/*
 * Wraps a titled list of items so it can be enumerated directly, for example as one section of a
 * grouped list; two groups count as equal when their titles match, whatever their items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PassMate.Models
{
    public class Group<T> : IEnumerable<T>
    {
        public Group(string name, IEnumerable<T> items)
        {
            this.Title = name;
            // Copies the items into a new list, so later changes to the source sequence don't
            // reach the group.
            this.Items = new List<T>(items);
            // Set once here from the initial count; later changes to Items don't update it.
            this.HasItems = Items.Count > 0;
        }

        public override bool Equals(object obj)
        {
            Group<T> that = obj as Group<T>;
            return (that != null) && (this.Title.Equals(that.Title));
        }

        public override int GetHashCode()
        {
            return this.Title.GetHashCode();
        }

        public string Title
        {
            get;
            set;
        }

        public IList<T> Items
        {
            get;
            set;
        }

        public bool HasItems { get; set; }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion
    }
}
