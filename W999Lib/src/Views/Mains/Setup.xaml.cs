using System.Windows.Controls;

namespace W999Lib.Views.Mains
{
    public partial class Setup : UserControl
    {
        public Setup()
        {
            InitializeComponent();
        }
    }
}
