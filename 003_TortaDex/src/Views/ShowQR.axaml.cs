using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace TortaDex.Views;
public class ShowQR : Window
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
        
        
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.9.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
        
        
        private void OnTimerElapsed(object? sender, EventArgs e)
        {
            hideQRCode.Stop();
            Dispatcher.UIThread.InvokeAsync(this.Close);
        }
    }
