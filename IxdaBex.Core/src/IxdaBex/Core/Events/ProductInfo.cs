/*
 * Bindable device entry: Name, IsChecked and ProductType raise change notifications through
 * SetProperty, while ViewName and HardwareId are plain auto-properties.
 */
using Prism.Mvvm;

namespace IxdaBex.Core.Events
{
    public class ProductInfo : BindableBase
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private bool _isChecked;
        /// <summary>
        /// Changes to these two properties are never announced to bound views.
        /// </summary>
        public string ViewName { get; set; }
        public string HardwareId { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set { SetProperty(ref _isChecked, value); }
        }

        private ProductType _productType;
        public ProductType ProductType
        {
            get => _productType;
            set { SetProperty(ref _productType, value); }
        }
        
    }
}
