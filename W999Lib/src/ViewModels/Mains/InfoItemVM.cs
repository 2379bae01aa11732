/*
 * Holds one label and value pair for the info lists. Name is fixed at construction, and Info
 * raises change notifications so bound text updates when the owning view model rewrites it.
 */
using Prism.Mvvm;

namespace W999Lib.ViewModels.Mains
{
    class InfoItemVM : BindableBase
    {
        private string _info = "";

        public InfoItemVM(string name, string info)
        {
            Name = name;
            Info = info;
        }

        public string Name { get; private set; }
        public string Info
        {
            get => _info;
            set
            {
                if (_info != value)
                {
                    SetProperty(ref _info, value);
                }
            }
        }
    }
}
