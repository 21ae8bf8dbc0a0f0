namespace Tao.Views
{
    public partial class UnregisteredWindow
    {
        public UnregisteredWindow()
        {
            InitializeComponent();
        }
    }
}
