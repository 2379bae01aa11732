using System.Windows.Controls;

namespace W999Lib.Views.Mains
{
    public partial class LcmSetting : UserControl
    {
        public LcmSetting()
        {
            InitializeComponent();
        }
    }
}
