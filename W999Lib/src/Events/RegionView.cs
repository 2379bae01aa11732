/*
 * Handed to every page of the main view as the "MainRegion" parameter; pages that subscribe learn
 * when the main view itself is left.
 */
using System;
using Prism.Regions;

namespace W999Lib.Events
{
    public class RegionView
    {
        public event Action<NavigationContext> NavigatedFrom;

        public void Notify(NavigationContext navigationContext)
        {
            NavigatedFrom?.Invoke(navigationContext);
        }
    }
}
