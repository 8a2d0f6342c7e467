/*
 * A bindable tree node holding a display name, a target object and an optional entry list, linked
 * upward through ParentNode. DisplayNameA and HolderTarget raise PropertyChanged only when the
 * stored value actually changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace GateWay.Data.Common
{
    public class SubTreeNode: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public object ParentNode { get; set; }

        /// <summary>
        /// Resolved once, on first use of the class; falls back to a fixed literal when the
        /// localized lookup returns null.
        /// </summary>
        public static string NullName = GateWay.Localization.AppLocalizationService.GetLang("RunParam_None") ?? "无";

        private string _DisplayName;
        public string DisplayNameA
        {
            get { return _DisplayName; }
            set
            {
                if (_DisplayName != value)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayNameA");
                }
            }
        }

        private object _HolderTarget = null;
        public object HolderTarget { get {
                return _HolderTarget;
            }
            set {
                // The comparison is by reference because the property is typed object, so an equal
                // but distinct instance still raises the event.
                if (_HolderTarget != value)
                {
                    _HolderTarget = value;
                    OnPropertyChanged(nameof(HolderTarget));
                }
            }
        }

        public virtual IList EnumEntrysA { set; get; } = null;

        /// <summary>
        /// Recurses to the first ancestor that is not a SubTreeNode: if C's parent is node B and
        /// B's parent is object A, C returns A; with a null parent it returns null.
        /// </summary>
        public object GetTopNode()
        {
            if (ParentNode is SubTreeNode)
            {
                return (ParentNode as SubTreeNode).GetTopNode();
            }
            return ParentNode;
        }
    }
}
