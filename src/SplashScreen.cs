using System.Windows.Forms;

namespace CalmeVia
{
    public partial class SplashScreen : Form
    {
        /// <summary>
        /// Shows and paints itself at once, since its creator never calls Show.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
            Show();
            Application.DoEvents();
        }
    }
}
