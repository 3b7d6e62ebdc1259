/*
 * Form listing certified NDF values; all its layout comes from InitializeComponent.
 */
using System.Windows.Forms;

namespace CalmeVia
{
    public partial class NDFCheckView : Form
    {
        public NDFCheckView()
        {
            InitializeComponent();
        }
    }
}
