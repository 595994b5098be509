using System.Windows;

namespace TalroLin
{
    /// <summary>
    /// Asks for the two-factor code; after ShowDialog the typed code is in _txtCode.
    /// </summary>
    public partial class GetCodeWindow
    {
        public string _txtCode = "";

        public GetCodeWindow()
        {
            InitializeComponent();
            txtCode.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            _txtCode = txtCode.Text;
            Close();
        }
    }
}
