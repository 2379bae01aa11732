using System.Windows.Controls;

namespace W999Lib.Views.Mains
{
    public partial class OverClocking : UserControl
    {
        public OverClocking()
        {
            InitializeComponent();
        }
    }
}
