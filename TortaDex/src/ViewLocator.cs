/*
 * Maps a view model to its view by naming convention. Every "ViewModel" in the type's full name
 * becomes "View", so TortaDex.ViewModels.MainViewModel resolves to TortaDex.Views.MainView.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace TortaDex
{
    public class ViewLocator : IDataTemplate
    {
        public Control? Build(object? param)
        {
            if (param is null)
                return null;

            var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
            var type = Type.GetType(name);

            if (type is not null)
            {
                // The view type needs a public parameterless constructor. An unresolved name gets
                // a placeholder TextBlock instead.
                return (Control)Activator.CreateInstance(type);
            }
            return new TextBlock { Text = "Not Found: " + name };
        }

        /// <summary>
        /// Only ObservableObject instances are passed to Build.
        /// </summary>
        public bool Match(object data) => data is ObservableObject;
    }
}
