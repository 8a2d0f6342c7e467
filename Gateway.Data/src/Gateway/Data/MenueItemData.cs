/*
 * An XML-node menu entry with a name, an enabled flag and child entries, exposed as bindable
 * properties; only IsEnabled raises change notifications.
 */
using GateWay.Base.Xml;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;

namespace GateWay.Data
{
    public class MenueItemData : BaseNode, INotifyPropertyChanged
    {
        public String name;
        public Boolean isEnabled;
        public List<MenueItemData> menuItems;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers; otherwise the call does nothing.
        /// </summary>
        public virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        public String Name
        {
            get { return name; }
        }

        public Boolean IsEnabled
        {
            get { return isEnabled; }
            // Notifies only when the value actually changes. Writing the public isEnabled field
            // directly bypasses this and raises no event.
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        /// <summary>
        /// Returns the same list object as the menuItems field, typed as a non-generic IList. It is
        /// null until menuItems is assigned.
        /// </summary>
        public IList MenuItems
        {
            get { return menuItems; }
        }

    }
}
