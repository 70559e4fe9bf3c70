/*
 * Overlay that Show and Hide toggle by setting visibility and hit testing together, so a shown
 * overlay catches pointer input and a hidden one lets it through.
 */
using Avalonia.Controls;

namespace Schule_als_Staat.Ui.Shared.SharedComponents;

public partial class LoadingAnimationOverlayUserControl : UserControl
{
    public LoadingAnimationOverlayUserControl()
    {
        InitializeComponent();
    }

    public void Show()
    {
        this.IsVisible = true;
        this.IsHitTestVisible = true;
    }

    public void Hide()
    {
        this.IsVisible = false;
        this.IsHitTestVisible = false;
    }
}
