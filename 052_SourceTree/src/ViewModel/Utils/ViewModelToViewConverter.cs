using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace SourceTree.ViewModel.Utils
{
    /// <summary>
    /// Placed on a view model as its TypeConverter, so that a ContentPresenter showing the view model
    /// gets a new TView with the view model as its DataContext.
    /// </summary>
    public class ViewModelToViewConverter<TViewModel, TView> : TypeConverter where TView : FrameworkElement, new()
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType != null && destinationType.IsAssignableFrom(typeof(TView)) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is TViewModel && destinationType != null && destinationType.IsAssignableFrom(typeof(TView)))
                return new TView { DataContext = value };
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
