using System.Windows.Controls;

namespace W999Lib.Views.Mains
{
    public partial class SystemInfo : UserControl
    {
        public SystemInfo()
        {
            InitializeComponent();
        }
    }
}
