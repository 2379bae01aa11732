using System.Windows.Controls;

namespace W999Lib.Views.Mains
{
    public partial class Monitoring : UserControl
    {
        public Monitoring()
        {
            InitializeComponent();
        }
    }
}
