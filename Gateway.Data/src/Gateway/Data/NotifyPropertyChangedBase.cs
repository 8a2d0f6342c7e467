/*
 * A reusable base class that raises PropertyChanged for a given property name, but only when
 * subscribers exist.
 */
using System.ComponentModel;
using System.Windows;

namespace GateWay.Data
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
