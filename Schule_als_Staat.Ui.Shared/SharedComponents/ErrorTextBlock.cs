using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Services;

namespace Schule_als_Staat.Ui.Shared.SharedComponents
{
    /// <summary>
    /// Ein Fehler-Interface, das Fehler in der UI anzeigen kann.
    /// Dieses verschwindet nach 5 Sekunden automatisch.
    /// </summary>
    public class ErrorTextBlock : TextBlock
    {
        private readonly DispatcherTimer m_fadeTimer;
        private int m_fehlerNummer;

        /// <summary>
        /// Initialisiert ein <see cref="ErrorTextBlock"/>
        /// </summary>
        public ErrorTextBlock()
        {
            TextAlignment = TextAlignment.Center;
            Foreground = Brushes.Red;
            FontSize = 30;
            FontWeight = FontWeight.Bold;
            TextWrapping = TextWrapping.Wrap;
            // Clicks pass through the message to the controls beneath it.
            IsHitTestVisible = false;

            m_fadeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            // Stopping first makes the tick fire once; the message then fades over 3 seconds after
            // the 5-second wait.
            m_fadeTimer.Tick += async (_, _) =>
            {
                m_fadeTimer.Stop();
                await Fade(TimeSpan.FromSeconds(3));
            };
        }

        /// <summary>
        /// Zeigt einen Fehler an
        /// </summary>
        /// <param name="message">Der zu zeigende Fehler.</param>
        /// <param name="fade">True, wenn der Fehler verschwinden soll. False, wenn nicht.</param>
        public void FehlerZeigen(string message = "Ein unerwarteter Fehler ist aufgetreten", bool fade = true)
        {
            // Invalidiere alte Task
            ++m_fehlerNummer;
            if (m_fadeTimer.IsEnabled)
            {
                // Stopping here lets the Start below count the full 5 seconds again for the new
                // message.
                m_fadeTimer.Stop();
            }

            // Stelle Komponente zurück auf Standard
            Opacity = 1;

            // Setze neuen Fehlert-Text
            Text = message;
            // A finished fade leaves opacity at 0, so the reset above is needed to show the text
            // again.
            IsVisible = true;

            // Er verschwindet nach 5000ms automatisch.
            if (fade)
            {
                m_fadeTimer.Start();
            }
        }

        /// <summary>
        /// Shows the error message read from the server response of the exception.
        /// </summary>
        public void FehlerZeigen(ApiException ex, bool fade = true)
        {
            var errorMessage = ApiExceptionErrorMessageDeserializer.DeserializeErrorMessage(ex.Response);
            FehlerZeigen(errorMessage, fade);
        }

        /// <summary>
        /// Versteckt einen Fehler.
        /// </summary>
        public void HideFehler()
        {
            // Verstecke das UI-Element
            IsVisible = false;
        }

        /// <summary>
        /// Macht ein UI-Element über die angegebene Dauer unsichtbar.
        /// </summary>
        /// <param name="duration">Die Dauer des Fade-Effektes</param>
        public async Task Fade(TimeSpan duration)
        {
            // Opacity step per 50 ms tick; for 3 seconds, 50 / 3000 ≈ 0.0167, so about 60 steps.
            var opacityDecrementPerTick =
                50 / duration.TotalMilliseconds;

            // A new message ends this fade, so it does not fade the new message too.
            var fehlerNummer = m_fehlerNummer;
            while (this.Opacity != 0 && fehlerNummer == m_fehlerNummer)
            {
                var newOpacity = Opacity - opacityDecrementPerTick;

                // Clamps to exactly 0, since repeated subtraction rarely lands on 0 and the loop
                // only ends there.
                if (newOpacity < 0)
                {
                    this.Opacity = 0;
                    break;
                }

                this.Opacity = newOpacity;

                await Task.Delay(50);
            }
        }


    }
}
