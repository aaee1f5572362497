/*
 * A help page that only loads its layout defined in XAML.
 */
using System.Windows;
using Microsoft.Phone.Controls;

namespace _3DPhotoMaker
{
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
        }
    }
}
