// Stand-in for Prism (not served by the package registry here): the MVVM members this program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Interactivity.InteractionRequest")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>Creates view models; the application hands in its container.</summary>
    public static class ViewModelLocationProvider
    {
        public static Func<Type, object> Factory { get; set; } = Activator.CreateInstance;

        /// <summary>Views.X becomes ViewModels.XViewModel (or XModel when X already ends in View).</summary>
        public static Type GetViewModelType(Type viewType)
        {
            // Only the naming rule decides the type here; Prism first looks for a view model type
            // or factory registered for the view.
            string name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);
        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d) || !(bool)e.NewValue || !(d is FrameworkElement view)) return;
            Type vmType = ViewModelLocationProvider.GetViewModelType(view.GetType());
            if (vmType != null) view.DataContext = ViewModelLocationProvider.Factory(vmType);
        }
    }
}
