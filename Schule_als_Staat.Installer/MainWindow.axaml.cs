/*
 * Sets the window's cursor from CursorService once the window has loaded and again each time its
 * scaling changes.
 */
using Avalonia.Controls;
using Schule_als_Staat.Ui.Shared;

namespace Schule_als_Staat.Installer
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Loaded += (_, _) =>
            {
                Cursor = CursorService.GetCursor(this);
            };
            ScalingChanged += (_, _) =>
            {
                Cursor = CursorService.GetCursor(this);
            };
        }
    }
}
