/*
 * Code-behind for the QR window, which closes itself thirty seconds after it loads. In design mode
 * the timer is never started.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;

namespace TortaDex.Views;
public partial class ShowQR : Window
{
    internal static String? CurrentIP { get; set; }

    private readonly DispatcherTimer hideQRCode = new() { Interval = TimeSpan.FromSeconds(30) };


        public ShowQR()
        {
            this.InitializeComponent();
            
        }

        private void Control_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Design.IsDesignMode) return;

            hideQRCode.Start();
            hideQRCode.Tick += OnTimerElapsed;
        }
        
        
        private void OnTimerElapsed(object? sender, EventArgs e)
        {
            // The timer is stopped first so that it does not tick again once the window has
            // closed.
            hideQRCode.Stop();
            Dispatcher.UIThread.InvokeAsync(this.Close);
        }
    }
