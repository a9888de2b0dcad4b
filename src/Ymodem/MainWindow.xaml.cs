/*
 * Builds the main window and loads a new Page1 and Page5 into its two frames after
 * InitializeComponent has created them from XAML.
 */
using System.Windows;

namespace Ymodem
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            frame_Page1.Navigate(new Page1());
            frame_Page5.Navigate(new Page5());
        }
    }
}
