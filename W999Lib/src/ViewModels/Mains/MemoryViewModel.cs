/*
 * Memory page view model that only records the hardware ID it was navigated with. Prism therefore
 * reuses the instance for navigation requests carrying that same ID, and leaving the page does
 * nothing.
 */
using Prism.Commands;
using Prism.Regions;
using Prism.Mvvm;

namespace W999Lib.ViewModels.Mains
{
    public class MemoryViewModel : BindableBase, INavigationAware
    {
        private string _hardwareId;

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters["Hardware ID"] as string == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }
        }
    }
}
