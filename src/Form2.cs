/*
 * A Windows Forms window whose constructor only calls InitializeComponent, adding no behavior of
 * its own.
 */
using System.Windows.Forms;

namespace DNP_211_Reader
{
    public partial class Form2 : Form
    {
        public Form2()
        {
            InitializeComponent();
        }
    }
}
