// Stand-in for Prism (not served by the package registry here): region navigation as this program calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public class NavigationParameters : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class NavigationContext
    {
        public NavigationContext(string regionName, string source, NavigationParameters parameters)
        {
            RegionName = regionName;
            Source = source;
            Parameters = parameters ?? new NavigationParameters();
        }

        public string RegionName { get; }
        public string Source { get; }
        public NavigationParameters Parameters { get; }
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// Regions are ContentControls named by the RegionName attached property; a request for a region
    /// that is not there yet waits until the property is set.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        /// <summary>
        /// These are static, so every RegionManager shares one set of regions, cached views and
        /// waiting requests, whereas each Prism region manager keeps its own.
        /// </summary>
        private static readonly Dictionary<string, ContentControl> Regions = new Dictionary<string, ContentControl>();
        private static readonly Dictionary<string, List<FrameworkElement>> RegionViews = new Dictionary<string, List<FrameworkElement>>();
        private static readonly List<NavigationContext> Pending = new List<NavigationContext>();
        private static IContainerProvider _container;

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);
        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public RegionManager(IContainerProvider container)
        {
            _container = container;
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a ContentControl becomes a region here; Prism's adapters also accept an
            // ItemsControl or a Selector.
            if (!(d is ContentControl control) || string.IsNullOrEmpty(e.NewValue as string)) return;
            string name = (string)e.NewValue;
            Regions[name] = control;
            foreach (NavigationContext context in Pending.Where(p => p.RegionName == name).ToList())
            {
                Pending.Remove(context);
                Navigate(context);
            }
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(regionName, source, navigationParameters);
            // Queuing the request for an unknown region differs from Prism, which reports that
            // navigation as failed.
            if (regionName != null && Regions.ContainsKey(regionName)) Navigate(context);
            else Pending.Add(context);
        }

        private static void Navigate(NavigationContext context)
        {
            ContentControl region = Regions[context.RegionName];
            if (!RegionViews.TryGetValue(context.RegionName, out List<FrameworkElement> views))
                RegionViews[context.RegionName] = views = new List<FrameworkElement>();

            Type viewType = _container.GetNavigationType(context.Source);
            // Only the DataContext is asked about INavigationAware; Prism asks the view itself as
            // well as its view model.
            FrameworkElement view = views.FirstOrDefault(v => v.GetType() == viewType
                && (!(v.DataContext is INavigationAware aware) || aware.IsNavigationTarget(context)));
            if (view == null)
            {
                view = (FrameworkElement)_container.Resolve(viewType);
                views.Add(view);
            }

            if (region.Content is FrameworkElement old && old != view && old.DataContext is INavigationAware oldAware)
                oldAware.OnNavigatedFrom(context);
            region.Content = view;
            (view.DataContext as INavigationAware)?.OnNavigatedTo(context);
        }
    }
}
