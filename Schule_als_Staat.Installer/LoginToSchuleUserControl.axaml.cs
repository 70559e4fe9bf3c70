/*
 * Gates installation behind a school choice and its password. Selection changes and text changes
 * both rerun LockUiElementsLogic, which unlocks the password box once a school with a positive id
 * is chosen, and unlocks the install button once a non-blank password is also present. Installing
 * checks the password through the API client. On a match, it swaps this control's content for the
 * install view.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Schule_als_Staat.ApiClient;

namespace Schule_als_Staat.Installer
{
    public partial class LoginToSchuleUserControl : UserControl
    {
        public LoginToSchuleUserControl()
        {
            InitializeComponent();
            SelectSchuleComboBox.OnSelectionChanged += SelectSchuleComboBoxOnSelectionChanged;
            PasswordTextBox.TextChanged += PasswordTextBoxOnTextChanged;
        }

        private void PasswordTextBoxOnTextChanged(object? sender, TextChangedEventArgs e)
        {
            if (!PasswordTextBox.IsInitialized) return;
            LockUiElementsLogic();
        }

        private void SelectSchuleComboBoxOnSelectionChanged(object? sender, EventArgs e)
        {
            if(!SelectSchuleComboBox.IsInitialized) return;
            LockUiElementsLogic();
        }
        private void LockUiElementsLogic()
        {
            var password = PasswordTextBox.Text;
            // A null id makes the lifted comparison false, so no selection counts as invalid just
            // like id 0, while id 3 would pass.
            var isSelectedValid = SelectSchuleComboBox.GetSelectedSchulId() > 0;
            var isPasswordValid = !string.IsNullOrWhiteSpace(password);

            PasswordTextBox.IsEnabled = isSelectedValid;
            InstallButton.IsEnabled = isSelectedValid && isPasswordValid;

        }

        private void ExitButton_OnClick(object? sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        private async void InstallButton_OnClick(object? sender, RoutedEventArgs e)
        {
            var selectedSchulId = SelectSchuleComboBox.GetSelectedSchulId();
            if (selectedSchulId == null)
            {
                ErrorTextBlock.FehlerZeigen("Sie müssen eine Schule auswählen", fade: true);
                return;
            }
            var eingegebenesPasswort = PasswordTextBox.Text;
            if(string.IsNullOrWhiteSpace(eingegebenesPasswort))
            {
                ErrorTextBlock.FehlerZeigen("Sie müssen ein Passwort eingeben", fade: true);
                return;
            }

            var validSchulId = selectedSchulId.Value;
            try
            {
                LoadingAnimationOverlay.Show();
                var doesPasswordMatch = await SasApiClientProvider.Client.DoesSchulePasswordMatchAsync(validSchulId, eingegebenesPasswort);
                if (!doesPasswordMatch)
                {
                    ErrorTextBlock.FehlerZeigen("Das eingegebene Passwort ist falsch", fade: true);
                    return;
                }
            }
            catch (ApiException ex)
            {

                ErrorTextBlock.FehlerZeigen(ex, fade: true);
                return;
            }
            catch (Exception)
            {
                ErrorTextBlock.FehlerZeigen(fade: true);
                return;
            }
            finally
            {
                // This runs on every exit from the try, including the early returns, so the
                // overlay is hidden whatever the outcome.
                LoadingAnimationOverlay.Hide();
            }

            // This is reached only after a confirmed password match, and it replaces this
            // control's whole content with the install view.
            Content = new InstallUserControl(selectedSchulId.Value, eingegebenesPasswort);
        }

        private void InputElement_OnKeyUp(object? sender, KeyEventArgs e)
        {
            if(e.Key != Key.Enter) return;
            // The click handler is async void, so this call returns at its first await and the key
            // handler does not wait for the password check.
            if(InstallButton.IsEnabled)
                InstallButton_OnClick(sender: sender, null);
        }
    }
}
