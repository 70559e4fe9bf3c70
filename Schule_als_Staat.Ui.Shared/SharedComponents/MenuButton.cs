/*
 * Defines a button subclass whose style key resolves to Button, so existing Button styles still
 * apply to it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using System;

namespace Schule_als_Staat.Ui.Shared.SharedComponents
{
    public class MenuButton : Button
    {
        protected override Type StyleKeyOverride => typeof(Button);

        public MenuButton()
        {
         
        }
    }
}
