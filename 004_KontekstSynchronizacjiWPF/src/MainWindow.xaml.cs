/*
 * Drives a WPF progress bar from a background thread by marshaling every update onto the UI thread
 * through its captured SynchronizationContext. The click handler captures the context and starts a
 * worker that steps from min to max, sending each value to the bar, sleeping between steps, then
 * sets the button caption.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace KontekstSynchronizacji_WPF
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared range and per-step delay in milliseconds; 0 to 100 at 100 ms gives 101 updates,
        /// about ten seconds.
        /// </summary>
        static int min = 0, max = 100, opoznienie = 100;
        public MainWindow()
        {
            InitializeComponent();
        }
        private void ResetujInterfejs(object sender, RoutedEventArgs e)
        {
            progressBar1.Minimum = min;
            progressBar1.Maximum = max;
            progressBar1.Value = min;
            button1.Content = "Kontekst synchronizacji";
        }
        private void ustawWartoscPaskaPostepu_KontekstSynchronizacji(object parametr)
        {
            // Runs on the UI thread and unboxes the loop counter passed as state.
            progressBar1.Value = (int)parametr;
        }
        private void kontrolaPaskaPostepu_KontekstSynchronizacji(Object parametr)
        {
            int i;
            SynchronizationContext przekazanyKontekstSynchronizacji;
            przekazanyKontekstSynchronizacji = parametr as SynchronizationContext;
            for (i = min; i <= max; ++i)
            {
                try
                {
                    // Send blocks the worker until the UI thread applies the value, so updates
                    // stay in order.
                    przekazanyKontekstSynchronizacji.Send(new SendOrPostCallback(ustawWartoscPaskaPostepu_KontekstSynchronizacji), i);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Wyjątek: " + e.Message);
                }
                Thread.Sleep(opoznienie);
            }
            przekazanyKontekstSynchronizacji.Send((niewykorzystany) => button1.Content = "Koniec", null);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Read on the UI thread before the worker starts, because the new thread's own Current
            // would not be the UI context.
            SynchronizationContext kontekstSynchronizacji = SynchronizationContext.Current;
            Thread workerThread = new Thread(kontrolaPaskaPostepu_KontekstSynchronizacji);
            workerThread.Start(kontekstSynchronizacji);
        }
    }
}
