using System.Windows.Controls;

namespace W999Lib.Views.Mains
{
    public partial class Memory : UserControl
    {
        public Memory()
        {
            InitializeComponent();
        }
    }
}
