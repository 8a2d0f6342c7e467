/*
 * Combines BaseNode with change notification: OnPropertyChanged raises PropertyChanged with the
 * given name when handlers are attached, and the class also implements IPropertyChanged.
 */
using GateWay.Base.Xml;
using GatwWay.Interface;
using System.ComponentModel;
using System.Windows;

namespace GateWay.Data
{
    public class NotifyPropertyChangedBaseNode : BaseNode, INotifyPropertyChanged, IPropertyChanged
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
